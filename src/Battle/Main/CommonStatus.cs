/*
 * Holds the battle stats, motion names and asset references of one battle character; the player
 * and supporter objects pass their status records to Initialize as this type. The stat properties
 * are virtual over protected fields, so a derived status can return a computed value while callers
 * still read Agility, Attack, MaxHp and the rest; Hp alone is not virtual. Dispose drops the three
 * asset references.
 */
using UnityEngine;

namespace Battle.Main {
	public class CommonStatus
	{
		public bool IsPlayer;				// このデータはプレイヤーキャラクターのデータか.
		public int Id;						// データ専用のID
		public string Name;					// 名前.
		public int Level;					// レベル.
		public int Race;					// 種族.
		public int Attribute;				// 属性.
		protected float mAgility;			// 素早さ.
		public int Vitality;				// 現在の共鳴値.
		protected int mMaxVitality;			// 最大の共鳴値.
		protected float mAttack;			// 攻撃力.
		protected float mDefence;			// 防御力.
		protected float mRecover;			// 被ダメージ倍率.
		private float mHp;					// 体力.
		protected float mMaxHp;				// 最大の体力.
		// モーション.
		public string MotionSortie;			// 出撃.
		public string MotionWait;			// 待機.
		public string MotionStun;			// 気絶.
		public string MotionShuffle;		// シャッフル交代.
		public string MotionDie;			// 死亡.
		public bool IsInsideStan;			// ぬるぽを超えるための、スタン処理を演出後にするフラグ.
		/// <summary>
		/// PlayerObject also treats this as the start of the attack interval: a waiting character
		/// attacks once Time.time minus this value reaches its agility, and adding deltaTime to it
		/// each call holds that interval back.
		/// </summary>
		public float LastAttackTime;		// 最後に受けた攻撃の時間（多重攻撃防止）.
		public GameObject SDCharPrefab;		// SD絵のプレハブ
		public GameObject SkillCutinPrefab;	// スキルカットインのプレハブ
		public Texture2D FaceIcon;			// 顔画像の素材
		public BattleObject Controller;		// コントローラ.
		//---------------------------------------------------------------
		public bool IsOnField;				// ドラック等で、現在出撃中か.
		public int Status;					// 出撃中のステータス.
		public bool IsPoison;				// 毒状態か.
		//---------------------------------------------------------------
		// Member functions.
		//---------------------------------------------------------------
		public virtual float Agility { get { return mAgility; } set { mAgility = value; } }
		public virtual int MaxVitality { get { return mMaxVitality; } set { mMaxVitality = value; } }
		public virtual float Attack { get { return mAttack; } set { mAttack = value; } }
		public virtual float Defence { get { return mDefence; } set { mDefence = value; } }
		public virtual float Recover { get { return mRecover; } set { mRecover = value; } }
		public float Hp { get { return mHp; } set { mHp = value; } }
		public virtual float MaxHp { get { return mMaxHp; } set { mMaxHp = value; } }
		
		// 終了時の破棄処理
		public virtual void Dispose()
		{
			// Only these references are cleared; stats, motion names and Controller keep their
			// values.
			SDCharPrefab = null;
			SkillCutinPrefab = null;
			FaceIcon = null;
		}
	}
}
