/// <summary>
/// Asset paths of a quest enemy. An enemy is drawn like a card: its icon id names the SD
/// character and the card icon it uses.
/// </summary>
public static class EnemyInfoExtension {
	public static string GetSDCharPath(this WebAPI.Gen.BeginBattle.BeginBattleResponse.EnemyInfo info) {
		return string.Format("SDChar/chara_sd_{0}", info.icon);
	}

	public static string GetIconPath(this WebAPI.Gen.BeginBattle.BeginBattleResponse.EnemyInfo info) {
		return string.Format("CardIcon/chara_icon_{0}", info.icon);
	}
}
