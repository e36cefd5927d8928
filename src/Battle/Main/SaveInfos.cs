namespace Battle.Main
{
	/// <summary>
	/// Battle state saved so an interrupted battle can resume. The per-player arrays are parallel
	/// and indexed alike.
	/// </summary>
	public class SaveInfos
	{
		public SaveInfos()
		{
			// -1 marks an empty field slot. This loop covers all six slots of FieldPlayerIndexes.
			for (int i = 6, index = 0; index < i; index++) FieldPlayerIndexes[index] = -1;
		}
		
		public string Version;


		// 関連情報
		// ------
		public bool IsContinue;							// 復帰中かどうか
		public int DefenseStatus;						// 防衛ステータス (防衛中 = 1, それ以外 = 0)
		public int Difficulty;							// クエスト難易度の値 (apiDataから取得する QuestId から計算する)
		public int ConsumAp;							// 消費AP (WebDefines.Gen.MstAreaQuest-maq_consume_ap. apiDataから取得する QuestId から計算する)
		public int ChapterNo;                           // 章番号(apiDataから取得する AreaType、AreaManagedId から計算する)
		public string AreaName;                         // 章タイトル名 (apiDataから取得する AreaType、AreaManagedId から計算する)
		public string QuestName;						// クエスト名 (apiDataから取得する QuestId から計算する)
		public bool isNagoyaQuest;                      // (クエスト名古屋版か? apiData から取得する QuestId から計算する)
		
		// 編成関連
		public int PartyId;                             // 自キャラID
		public int SupporterId;							// サポーターID
		
		public string EpilogueUrl;
		
		/// <summary>
		/// バトル開始からの経過時間.
		/// </summary>
		public float StartTime;

		/// <summary>
		/// 最大ダメージ.
		/// </summary>
		public int MaxDamage;

		/// <summary>
		/// 必殺技に使用した合計タレント力.
		/// ※必殺合体はこの値に加算しない.
		/// </summary>
		public int UseSummonPoints;

        /// <summary>
        /// チェインした回数.
        /// </summary>
        public int SkillChainCount;
		/// <summary>
		/// 「被撃破時再出撃禁止までの敵出撃エネミー数」(途中復帰データ保存)
		/// </summary>
		public int SortieEnemyCount;

        // 敵のステータス関連
        // ------
        public float StageCurrentPostion;		// ステージ先頭からの移動距離
		public float StageSavedPosition;
		public float NextEnemyAppearTimer;
		public bool IsUsedSupportSkill;
		public bool IsLoseScreen;
		public bool IsSkipPrologue;
		
		/// <summary>
		/// This fixed length of 5 does not match the 6 slots of FieldPlayerIndexes.
		/// </summary>
		public int[] MemberId = new int[5];		// メンバーは 5人、6人未対応
		
		// プレイヤーのステータス関連
		// ------
		public int[] FieldPlayerIndexes = new int[6];	// フィールド内プレイヤーの PlayerStatus.PositionId

		public int SummonLevel;
		public float SummonPoints;
		public float UnisonPoints;
		public int PlayerCount;
		/// <summary>
		/// These arrays start out null. The code that saves them must size them, normally to
		/// PlayerCount.
		/// </summary>
		public int[] PlayerListId;
		public float[] PlayerHp;
		public int[] PlayerStrengthLevel;
		public float[] PlayerReturnCount;       // IsCanSortie == false にしてから ReturnCount までの値
		public float[] PlayerCanSortieInterval; // IsCanSortie == false になってから true になるまでの時間
		public float[] PlayerUnisonUpCount;
		public float[] PlayerUnisonUpRate;
		public float[] PlayerAttack;
		public float[] PlayerDefence;
		public float[] PlayerAgility;
		/// <summary>
		/// These store the half-cost counter and rate of the scene, so the cost reduction resumes
		/// with its remaining duration.
		/// </summary>
		public float SkillHarfCostCount;
		public float SkillHarfCostRate;
		public float MovePointDecreaseCount;
		public float MovePointDecreaseRate;

		// 敵のステータス関連
		// ------
		public float EnemyHp;
		public int CurrentEnemyIndex;
		public float[] EnemyPositon;
		public int DropGold;
		public int DropExp;
		/// <summary>
		/// DropItem is fixed at four entries, while the status-effect arrays below start out null.
		/// </summary>
		public int[] DropItem = new int[4];

		// ステータス異常関連.
		public bool[] StatusEffectFlag;
		public int[] StatusEffectState;
		public int[] StatusEffectId;
		public float[] StatusEffectParam;
		public int[] StatusEffectType;
		public bool[] StatusEffectIsInitialized;
		public bool[] StatusEffectIsComplete;
		public float[] StatusEffectStartTime;
		public float[] StatusEffectTimeLength;
	}
}
