namespace Battle
{
	/// <summary>
	/// Which battle is running. The pieces shared by the quest battle and the PvP battle (damage
	/// popups and effects, status effects, the rotate flick) read it to find their scene.
	/// </summary>
	public static class BattleContext
	{
		public enum ContentType
		{
			MAIN,	// クエストバトル
			PVP,	// 対人戦
		}

		/// <summary>
		/// Set by each battle scene in its Awake.
		/// </summary>
		public static ContentType Contents;
	}
}
