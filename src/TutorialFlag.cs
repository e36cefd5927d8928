/// <summary>
/// Tutorial steps. Flag n is character n-1 of PlayerData.Status.TutorialStatus, which is '0' while
/// the step is not done; the server keeps the string and UpdateTutorialStatus marks one step done.
///
/// Download to EndComment are the steps of the first play, in the order they are played:
/// TutorialController.GetInProgressFlag takes the first '0' as the step in progress and
/// SendToInProgressScene sends the player to its scene. BattleMainScene.IsPassedBattleTutorial
/// counts the battle tutorial passed when the step in progress is above 15, that is after
/// EpilogueQuest2. The flags after EndComment are single tips and dialogs that screens mark done
/// on their own, outside that order.
/// </summary>
public enum TutorialFlag
{
	None = 0,

	Download = 1,
	RegisterName = 2,
	Prologue = 3,
	SelectQuest1 = 4,
	PrologueQuest1 = 5,
	BattleQuest1 = 6,
	EpilogueQuest1 = 7,
	NavigateGasha = 8,
	DrawGasha = 9,
	NavigatePartyEdit = 10,
	PartyEdit = 11,
	SelectQuest2 = 12,
	PrologueQuest2 = 13,
	BattleQuest2 = 14,
	EpilogueQuest2 = 15,
	NavigateMedalGasha = 16,
	DrawMedalGasha = 17,
	EndComment = 18,

	/// <summary>Sent instead of EpilogueQuest1 when the quest has no epilogue to play.</summary>
	EpilogueQuest1_End = 19,
	/// <summary>Sent instead of EpilogueQuest2 when the quest has no epilogue to play.</summary>
	EpilogueQuest2_End = 20,
	UnlockPVP = 21,
	NagoyaUnlockDialog = 22,
	SlideshowDefense = 23,
	SlideshowGrade = 24,
	SlideshowGrowth = 25,
	SlideshowLimitBreak = 26,
	SlideshowLobby = 27,
	SlideshowPvp1 = 28,
	SlideshowPvpEntry = 29,
}
