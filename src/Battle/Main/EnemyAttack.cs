namespace Battle.Main {
	public class EnemyAttack
	{
		public int AttackId;			// 攻撃ID
		public float AttackRate;		// 攻撃倍率
		public short Ratio;				// 比率
		public short AttackCount;		// 攻撃回数
		public float ShuffleRate;		// シャッフル攻撃係数
		/// <summary>
		/// Direction holds one value per entry.
		/// </summary>
		public short[] Direction;		// 方向
		public short Attribute;			// 属性
		public bool IsSpcialAttack;		// 特殊攻撃か.
		public EnemySpecialAttack SpecialAttack;	// 特殊攻撃の中身.
		public string Motion;				// モーション指定.
	}

	public class EnemySpecialAttack {
		public string Name;							// 特殊攻撃の名前.
		public int[] Effect;						// 副作用の効果.
		public float[] EffectParam;					// 効果の大きさについての引数.
		public int BreakVitality;					// 共鳴値.
	}
}
