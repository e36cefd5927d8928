namespace Battle.Main
{
	/// <summary>
	/// バトル報酬画面. The third result screen of the scene, hidden with the other two until the
	/// battle is over.
	/// </summary>
	public class BattleRewardScreen : PauseScreen
	{
	}
}
