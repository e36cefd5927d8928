/*
 * StatusEffect holds one timed effect's state, length, parameter and type. For states that have a
 * trigger name, it spawns a bad-status prefab under the target and starts its animation, and
 * DestroyObject removes that spawned object. StatusEffectManager fills a pool with max
 * StatusEffect instances up front, with ids 0 to max-1.
 */
using UnityEngine;

namespace Battle
{
    public class StatusEffect
    {
		/// <summary>
		/// Indexed by state in Set. Only states 7, 8 and 9 have trigger names; states whose entry
		/// is string.Empty spawn nothing, and a state outside 0 to 10 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public readonly string[] ABNORMAL_STATE_TRIGGER_NAME_TABLE = new string[] 
		{
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			"Confusion",
			"Poison",
			"Blind",
			string.Empty,
		};

        /// <summary>
        /// コンストラクタです.
        /// </summary>
        public StatusEffect()
        {
            IsInitialized = false;
            IsComplete = false;
        }

        /// <summary>
        /// IDを取得、設定します.
        /// </summary>
        public int Id { get; set; }

		protected int mState;

		protected float mTimeLength = 0f;

		protected float mParam = 0f;

		protected int mEffectTarget = 0;

		public float Param { get { return mParam; } }

		public int Type { get { return mType; } }

		protected int mType;

		public int EffectTarget { get { return mEffectTarget; } }

		public System.Action Next { get; set; }

		/// <summary>
		/// 初期化済みかどうかを取得、設定します.
		/// </summary>
		public bool IsInitialized { get; set; }

		/// <summary>
		/// 処理終了しているかどうか設定します.
		/// </summary>
		public bool IsComplete { get; set; }

		public int State { get { return mState; } }

		public float StartTime { get; set; }

		/// <summary>
		/// 効果時間を取得、設定します.
		/// </summary>
		public float TimeLength
		{
			get
			{
				return mTimeLength;
			}

			set
			{
				mTimeLength = value;
			}
		}

		public void Set(GameObject obj, int state, float length, float effectParam, int type)
		{
			// Every call resets IsInitialized and IsComplete, so a reused pooled instance starts
			// fresh.
			mState = state;
			mTimeLength = length;
			mParam = effectParam;
			mType = type;
			IsInitialized = false;
			IsComplete = false;

			if (ABNORMAL_STATE_TRIGGER_NAME_TABLE[state] != string.Empty)
			{
				GameObject newObject = null;
				// In main battles the prefab comes from BattleMainScene and goes under the child
				// named "EnemyTransform". Otherwise it comes from BattlePvpScene and goes under
				// "PlayerTransform". The named child must exist.
				if (BattleContext.Contents == BattleContext.ContentType.MAIN)
				{
					newObject = NGUITools.AddChild(obj.transform.FindChild("EnemyTransform").gameObject, BattleMainScene.Instance.BadStatusPrefab);
				}
				else
				{
					newObject = NGUITools.AddChild(obj.transform.FindChild("PlayerTransform").gameObject, BattlePvpScene.Instance.BadStatusPrefab);
				}
				
				// The cached Animator is what DestroyObject later uses to find the spawned object.
				mAnimator = newObject.GetComponent<Animator>();
				mAnimator.SetTrigger(ABNORMAL_STATE_TRIGGER_NAME_TABLE[state]);
			}
		}

		protected Animator mAnimator = null;

		public void DestroyObject()
		{
			if (null != mAnimator)
			{
				// Destroys the whole spawned GameObject, not just the Animator, and clears the
				// reference so repeated calls do nothing.
				Object.Destroy(mAnimator.gameObject);
				mAnimator = null;
			}
		}
    }

	public class StatusEffectManager : InstancePoolBuffer<StatusEffect>
	{
        public StatusEffectManager(int max) : base(max, true)
        {
            for (var i = 0; i < max; ++i)
            {
                // CreateObject pushes each instance into mObjectsPool itself, so the loop only
                // supplies ids.
                CreateObject(i);
            }
        }

        /// <summary>
        /// オブジェクトを新規作成します.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override StatusEffect CreateObject(int id)
        {
            var obj = new StatusEffect();
            obj.Id = id;
            InitializeObject(obj);
            mObjectsPool.Push(obj);
            return obj;
        }

        /// <summary>
        /// オブジェクトの初期化を行います.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override StatusEffect InitializeObject(StatusEffect obj)
        {
            // Returns the object unchanged; CreateObject calls it before pushing.
            return obj;
        }
	}
}
