namespace Battle.Main
{
	/// <summary>
	/// コンティニュー画面. Opened when the enemy has reached the goal; besides the quest details of
	/// PauseScreen it holds the continue button (BattleMainScene.OnClickContinueButton) and the
	/// give-up button (BattleMainScene.OnClickEliminatedBattle).
	/// </summary>
	public class ContinueScreen : PauseScreen
	{
	}
}
