namespace Quest
{
	/// <summary>
	/// クエスト画面のタブ。
	/// QuestSaveData saves one area ID per tab as an array indexed by these values, so the order
	/// must stay as is.
	/// </summary>
	public enum MenuCategory
	{
		Story,		// ストーリー
		Event,		// イベント
		Nagoya,		// 名古屋決戦編
	}

	/// <summary>
	/// エリアの種類
	/// </summary>
	public enum AreaCategory
	{
		Story,		// ストーリー (常設)
		Event,		// イベント
		Defense,	// 防衛
	}

	/// <summary>
	/// エリアの状態。GetUserQuestList の area_status で、送る値と同じ番号。
	/// </summary>
	public enum AreaStatus
	{
		Open = 0,		// 通常
		Defense = 1,	// 防衛中
		Recover = 2,	// 復旧中
	}

	/// <summary>
	/// エリアバナー・マップパーツの表示状態
	/// </summary>
	public enum QuestStageButtonState
	{
		Normal,		// 通常
		Defense,	// 防衛中
		Recover,	// 復旧中
	}

	/// <summary>
	/// 出現する敵の属性。The server sends them as a bit set, one bit per attribute in the order of
	/// the attribute IDs 1 to 5 (火, 水, 木, 光, 闇).
	/// </summary>
	[System.Flags]
	public enum QuestAttributes
	{
		Fire		= 1 << 0,	// 火
		Water		= 1 << 1,	// 水
		Tree		= 1 << 2,	// 木
		Light		= 1 << 3,	// 光
		Darkness	= 1 << 4,	// 闇
	}

	/// <summary>
	/// フィールド効果の種類 (表示色)
	/// </summary>
	public enum FieldEffectType
	{
		UP,		// 上昇
		DOWN,	// 低下
		Ex,		// 特殊
	}

	/// <summary>
	/// キャンペーンの種類。The IDs other than None are the ones QuestAreaBanner.GetCampaignText
	/// names.
	/// </summary>
	public enum CampaignCategory
	{
		None = 0,	// キャンペーンなし
	}

	/// <summary>
	/// エリアのタイプ (area_type)。The client only orders the event areas by it, so no value is named.
	/// </summary>
	public enum AreaType
	{
	}

	/// <summary>
	/// 防衛エリアの敵の種類 (enemy_type)。Kept as the server sends it.
	/// </summary>
	public enum DefenseEnemyType
	{
	}

	/// <summary>
	/// 防衛エリアの状態 (status)。Kept as the server sends it.
	/// </summary>
	public enum DefenseStatus
	{
	}

	/// <summary>
	/// バトル開始時に送るクエストの種類 (BeginBattle の area_type)
	/// </summary>
	public enum QuestType
	{
		General = 0,	// 通常
		FirstTime = 1,	// 防衛の初回
	}

	/// <summary>
	/// ワールドID。AreaData.WorldID is an int, so these are int constants.
	/// </summary>
	public static class WorldID
	{
		public const int Infection = 2;		// 名古屋決戦編
	}
}
