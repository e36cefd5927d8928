using System;
using System.IO;
using System.Linq;
using Xunit;

public class TutorialTests
{
	// The first quest of the tutorial, in the session that made the player, after the prologue: the
	// quest screen's navi leads to the area and its one quest (SelectQuest1), the quest's prologue
	// talk (PrologueQuest1), the tutorial battle, whose guide comes up once it is under way and which
	// is marked done when its enemy is beaten (BattleQuest1), the result with the dropped item, and
	// the quest's epilogue talk (EpilogueQuest1), after which the quest screen's gasha navi comes up.
	[Fact]
	public void TheFirstQuestLeadsThroughItsTalksAndTheTutorialBattle()
	{
		using (var game = new Game())
		{
			TutorialStartTests.StartPrologue(game);
			game.Do("tap OnTapSkip");
			game.WaitFor("input InputNameField");
			game.Do("type InputNameField \"Tester\"");
			game.Do("tap OKButton");
			TutorialStartTests.TapUntil(game, "Placeholder line 5: the prologue ends.");
			TutorialStartTests.TapUntil(game, "label NameLabel: Tester");
			CloseNavi(game, "Placeholder navi: choose the first area.");
			game.Do("tap InitActiveBanner");
			CloseNavi(game, "Placeholder navi: choose the first quest.");
			Assert.DoesNotContain("QuestBanner1", game.Do("show"));
			game.Do("tap QuestBanner0");
			game.WaitFor("label ConsumptionStaminaNumber: ");
			game.Do("tap OnClickSortie");
			game.WaitFor("Placeholder line: the first quest's prologue.");
			Assert.Equal(Status(4), Player(game)[0]);
			Talk(game);
			game.WaitForScene("BattleMainScene");
			Assert.Equal(Status(5), Player(game)[0]);

			StartTutorialBattle(game, "Placeholder navi: the first battle.", 0, 3, 1, 2);
			BattleTests.RunUntil(game, "label PlayerLevel1: Rank.1\n");
			Assert.Equal(Status(6), Player(game)[0]);
			Assert.Contains("label NumLabel(Clone): 1\n", ToEpilogue(game));
			game.WaitFor("Placeholder line: the first quest's epilogue.");
			Assert.Equal(Status(6), Player(game)[0]);
			Talk(game);
			game.WaitForScene("QuestScene");
			var shown = game.WaitFor("label Text: Placeholder navi: the first quest is won.");
			Assert.Equal(Status(7), Player(game)[0]);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The tutorial after the first quest, from a start that finds the server's status at
	// NavigateGasha: the quest screen's navi leads to the gasha (NavigateGasha), a stone draw
	// (DrawGasha), the character menu (NavigatePartyEdit), a fourth member for the party
	// (PartyEdit), and the quest screen of the second quest with its navis: its area and quest, the
	// tutorial's supporter, the only one the server offers (SelectQuest2), the prologue talk
	// (PrologueQuest2), the battle of two enemies (BattleQuest2) and the epilogue talk
	// (EpilogueQuest2), after which the medal gasha's navi comes up; each step is marked done on
	// the server as it is passed.
	[Fact]
	public void TheGashaAndPartyEditStepsLeadToTheSecondQuest()
	{
		using (var game = Restarted(TutorialFlag.EpilogueQuest1, (server, id) => server.ClearQuests(id, 1010101)))
		{
			game.WaitForScene("QuestScene");
			CloseNavi(game, "Placeholder navi: the first quest is won.");
			CloseNavi(game, "Placeholder navi: on to the gasha.");
			game.Do("tap OnTapGasha");
			game.WaitForScene("GashaScene");
			Assert.Equal(Status(8), Player(game)[0]);

			game.Do("tap Texture");
			game.WaitFor("button Button02");
			game.Do("tap Button02");
			game.WaitForScene("GashaMovieScene");
			game.WaitFor("label NameLabel");
			game.Do("tap OnTapSkip");
			game.WaitForScene("GashaGetCardListScene");
			game.Do("tap BackButton");
			game.WaitForScene("GashaScene");
			Assert.Equal(Status(9), Player(game)[0]);
			Assert.Equal("4", Player(game)[2]);

			game.Do("tap OnTapCharacter");
			game.WaitForScene("CharacterMenuScene");
			Assert.Equal(Status(10), Player(game)[0]);
			// A tap comes once the screen is shown: in the frame that loads a scene the change still
			// holds the screen, and the tutorial's routine waits for the tap from the next frame on
			// (a tap before that is lost, and the routine waits on).
			game.Session.Run(1);
			game.Do("tap OnTapEditParty");
			game.WaitForScene("PartyEditScene");
			game.Session.Run(1);
			game.Do("tap OnTapMember 4");
			game.WaitForScene("PartyMemberSelectScene");
			// The guide comes up over the last card before the player taps it (the member scene loads its
			// cards first; a slow machine takes a while).
			game.Session.Run(3);
			game.Do("tap \"Card 0003.OnClick\"");
			game.WaitForScene("PartyEditScene");
			WaitForStatus(game, 11);
			// The card picked for the fourth member's slot is the last of the four, the one drawn.
			Assert.EndsWith(",4", game.Session.Server.PartySummary(game.Session.Server.PlayerIds()[0], 1)[2]);

			game.Do("tap OnTapQuest");
			game.WaitForScene("QuestScene");
			CloseNavi(game, "Placeholder navi: choose the area of the second quest.");
			game.Do("tap InitActiveBanner");
			CloseNavi(game, "Placeholder navi: choose the second quest.");
			game.Do("tap QuestBanner0");
			game.WaitForScene("SupportSelectionScene");
			CloseNavi(game, "Placeholder navi: choose the supporter.");
			game.WaitFor("label PlayerName: 支援兵\n");
			game.Do("tap SupportSelectionBanner.OnTap");
			game.WaitFor("label ConsumptionStaminaNumber: ");
			game.Do("tap OnClickSortie");
			game.WaitFor("Placeholder line: the second quest's prologue.");
			Assert.Equal(Status(12), Player(game)[0]);
			Talk(game);
			game.WaitForScene("BattleMainScene");
			Assert.Equal(Status(13), Player(game)[0]);
			Assert.Equal(-1, game.Session.Server.QuestBattleStart(game.Session.Server.PlayerIds()[0])[2]);

			StartTutorialBattle(game, "Placeholder navi: the second battle.", 0, 3, 1, 2, 2, 4);
			BattleTests.RunUntil(game, "label PlayerLevel1: Rank.");
			Assert.Equal(Status(14), Player(game)[0]);
			ToEpilogue(game);
			game.WaitFor("Placeholder line: the second quest's epilogue.");
			Talk(game);
			game.WaitForScene("QuestScene");
			var shown = game.WaitFor("label Text: Placeholder navi: the second quest is won.");
			Assert.Equal(Status(15), Player(game)[0]);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The end of the tutorial, from a start that finds the server's status after the second
	// quest: the navi leads to the gasha (NavigateMedalGasha), a draw of the medal gasha paid with
	// the medals that a new player starts with (DrawMedalGasha), the end of the tutorial on the
	// gasha screen (EndComment), and the home screen, whose footer is open again.
	[Fact]
	public void TheMedalGashaEndsTheTutorialAtHome()
	{
		using (var game = Restarted(TutorialFlag.EpilogueQuest2))
		{
			game.WaitForScene("QuestScene");
			CloseNavi(game, "Placeholder navi: the second quest is won.");
			CloseNavi(game, "Placeholder navi: on to the medal gasha.");
			game.Do("tap OnTapGasha");
			game.WaitForScene("GashaScene");
			Assert.Equal(Status(16), Player(game)[0]);

			game.WaitFor("label StockLabel: 5");
			game.Do("tap Texture");
			game.WaitFor("button Button02");
			game.Do("tap Button02");
			game.WaitForScene("GashaMovieScene");
			game.WaitFor("label NameLabel");
			game.Do("tap OnTapSkip");
			game.WaitForScene("GashaGetCardListScene");
			Assert.Equal(0, game.Session.Server.Wallet(game.Session.Server.PlayerIds()[0])[1]);
			game.Do("tap BackButton");
			game.WaitForScene("GashaScene");
			game.WaitFor("label StockLabel: 4");
			Assert.Equal(Status(18), Player(game)[0]);

			game.Do("tap OnTapMypage");
			game.WaitForScene("MypageScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// A start that finds the tutorial at a quest battle's step with no battle under way on the
	// server (CheckTmpBattle) makes the player anew: a new player id, the tutorial from its first
	// step, the initial download.
	[Fact]
	public void AQuestStepWithoutItsBattleStartsThePlayerAnew()
	{
		using (var game = Restarted(TutorialFlag.SelectQuest1))
		{
			game.WaitForScene("InitialDownloadScene");
			var ids = game.Session.Server.PlayerIds().OrderBy(id => id).ToArray();
			Assert.Equal(2, ids.Length);
			Assert.Equal(Status(0), game.Session.Server.PlayerSummary(ids[1])[0]);
			Assert.Equal(Status(4), game.Session.Server.PlayerSummary(ids[0])[0]);
		}
	}

	// A new player whose data the server holds with the tutorial done up to the flag, started
	// again: the game start goes to the step that the server's status holds.
	static Game Restarted(TutorialFlag doneUpTo, Action<GameServer.Server, string> prepare = null)
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Game.NewPlayer(data, (int)doneUpTo, prepare);
		var game = new Game(data: data);
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		return game;
	}

	// Waits for the navi's message and closes it with a tap on its cover.
	static void CloseNavi(Game game, string text)
	{
		game.WaitFor("label Text: " + text);
		game.Session.Run(0.5);
		Assert.Equal("ok\n", game.Do("tap BlackCoverPrefab(Clone)"));
		game.Session.Run(0.5);
	}

	// A tutorial battle from its start tap: the step's guide closed, then the sorties, each a panel
	// and a place.
	static void StartTutorialBattle(Game game, string guide, params int[] sorties)
	{
		BattleTests.RunUntil(game, "button MenuButton");
		game.Do("tap OnClickBattleStartTap");
		CloseNavi(game, guide);
		for (int i = 0; i < sorties.Length; i += 2) BattleTests.Sortie(game, sorties[i], sorties[i + 1]);
	}

	// The result screens of a won battle tapped through until the epilogue talk opens.
	static string ToEpilogue(Game game)
	{
		var shown = "";
		for (int i = 0; i < 30 && !game.Do("scenes").Contains("scene TalkScene\n"); i++)
		{
			shown += game.Do("show");
			game.Do("tap OnClickOkButton");
			BattleTests.Run(game, 1);
		}
		return shown;
	}

	// Reads a talk to its end: a tap on the message area completes the line, the next ends the talk.
	static void Talk(Game game)
	{
		game.Session.Run(1);
		game.Do("tap OnTapMessageArea");
		game.Session.Run(0.5);
		game.Do("tap OnTapMessageArea");
		for (int i = 0; i < 50 && game.Do("scenes").Contains("scene TalkScene\n"); i++) game.Session.Run(0.2);
	}

	// Runs the game until the server's tutorial status has the steps up to the flag done.
	static void WaitForStatus(Game game, int doneUpTo)
	{
		for (int i = 0; i < 50 && Player(game)[0] != Status(doneUpTo); i++) game.Session.Run(0.2);
		Assert.Equal(Status(doneUpTo), Player(game)[0]);
	}

	// The server's tutorial status with the steps up to the flag done.
	static string Status(int doneUpTo)
	{
		return new string('1', doneUpTo) + new string('0', 29 - doneUpTo);
	}

	// The server's view of the only player: tutorial status, name, card count, device id.
	static string[] Player(Game game)
	{
		return game.Session.Server.PlayerSummary(game.Session.Server.PlayerIds()[0]);
	}
}
