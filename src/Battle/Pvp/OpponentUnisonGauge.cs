/*
 * Shows the opponent party's unison points in a gauge every frame, with Gauge.Max fixed at
 * Const.MAX_UNISON_POINT. When the points reach that maximum, AttackLabel fades in by 0.1 alpha
 * per frame, and below it the label fades out the same way. PlayBreakAnimation sets a trigger on
 * the Animator that Awake caches.
 */
using UnityEngine;

namespace Battle.Pvp
{
    /// <summary>
    /// @class 対戦相手のユニゾンゲージを制御します.
    /// </summary>
    public class OpponentUnisonGauge : MonoBehaviour
    {
        /// <summary>
        /// トリガー名です.
        /// </summary>
        protected const string ENEMY_BREAK_TRIGGER_NAME = "EnemyGaugeBreak";

        /// <summary>
        /// ゲージです.
        /// </summary>
        [SerializeField] public Gauge Gauge;

        /// <summary>
        /// ラベルです.
        /// </summary>
        [SerializeField] public UISprite AttackLabel;

        /// <summary>
        /// アニメーター.
        /// </summary>
        protected Animator mAnimator;

        /// <summary>
        /// ゲージが満タン時のアニメーション演出を開始します.
        /// </summary>
		public void PlayBreakAnimation()
		{
			// Depends on Awake having cached the Animator of this GameObject.
			mAnimator.SetTrigger(ENEMY_BREAK_TRIGGER_NAME);
		}

        /// <summary>
        /// 初期化しています.
        /// </summary>
		public void Awake()
		{
			mAnimator = GetComponent<Animator>();
		}

        protected void Update()
        {
			var context = BattlePvpScene.Instance;
			var controller = context.Controller;
			if (null != controller)
			{
				var opponentParty = controller.OpponentParty;
				if (null != opponentParty)
				{
					// ゲージに現在値を設定しています.
					var currentValue = opponentParty.UnisonPoint;

					var c = AttackLabel.color;
					// Steps are per frame, not per second: at full points an alpha of 0 reaches 1
					// after ten frames whatever the frame rate.
					if (Const.MAX_UNISON_POINT <= currentValue)
					{
                        if (c.a < 1.0f)
                        {
                            c.a += 0.1f;
                            AttackLabel.color = c;
                        }
					}
                    else
                    {
                        if (0.0f < c.a)
                        {
                            c.a -= 0.1f;
                            AttackLabel.color = c;
                        }
                    }

					Gauge.Current = currentValue;

					// ゲージの最大値を設定しています.
					Gauge.Max = Const.MAX_UNISON_POINT;
				}
			}
        }
    }
}
