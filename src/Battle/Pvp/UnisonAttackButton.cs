/*
 * Mirrors the player party's unison points into a gauge every frame. Awake makes the attack label
 * transparent, caches the Animator and stops the full-gauge particles. When points reach the
 * maximum while input is accepted, the particles play and the label fades in; otherwise the
 * particles stop and the label fades out. PlayBreakAnimation fires the break trigger on the cached
 * Animator.
 */
using UnityEngine;

namespace Battle.Pvp
{
	public class UnisonAttackButton : MonoBehaviour
	{
		/// <summary>
		/// ゲージ破壊時のトリガー名
		/// </summary>
		protected const string	PLAYER_BREAK_TRIGGER_NAME = "PlayerGaugeBreak";
	
		/// <summary>
		/// ゲージ本体
		/// </summary>
		[SerializeField] public Gauge Gauge;
		
		/// <summary>
		/// パーティー名ラベル
		/// </summary>
		[SerializeField] public UISprite AttackLabel;

		/// <summary>
		/// スキルチェンゲージがMAXになった時のパーティクルシステム
		/// </summary>
		[SerializeField] public ParticleSystem FxSkillChainFull;

		/// <summary>
		/// アニメーターキャッシュ。
		/// </summary>
		protected Animator mAnimator;

		protected bool mButtonFlag;
		
		public void PlayBreakAnimation()
		{
			mAnimator.SetTrigger( PLAYER_BREAK_TRIGGER_NAME );
		}

		public void Awake()
		{
			Color color = AttackLabel.color;
			color.a = 0;
			AttackLabel.color = color;
			mAnimator = GetComponent<Animator>();
			FxSkillChainFull.Stop();
		}

		/// <summary>
		/// 毎フレーム更新処理。
		/// </summary>
		protected void Update()
		{
			var battle = BattlePvpScene.Instance;
			{
				var controller = battle.Controller;
				if (controller != null) {
					{
						Party party = controller.PlayerParty;
						if (party != null) {
							float unisonPoint = (party.UnisonPoint);
							Color color = AttackLabel.color;
							if(Const.MAX_UNISON_POINT <= unisonPoint && controller.IsAcceptUserInput){
								if (FxSkillChainFull.isStopped) {
									FxSkillChainFull.Play ();
								}
								// Both bounds together mean the points equal the maximum exactly,
								// and the gauge still holds last frame's value, so the sound plays
								// once on the frame the gauge first fills.
								if(Const.MAX_UNISON_POINT > this.Gauge.Current && Const.MAX_UNISON_POINT >= unisonPoint){
									SoundManager.Play (SoundID.SE_0040, false, 2);
								}
								if(color.a < 1f ){
									// Steps of 0.1 per frame take about ten frames to go from
									// transparent to opaque.
									color.a = color.a+0.1f;
									AttackLabel.color = color;
								}
							}else{
								if (FxSkillChainFull.isPlaying) {
									FxSkillChainFull.Stop ();
								}
								if(0f < color.a ){
									color.a = color.a-0.1f;
									AttackLabel.color = color;
								}
							}
	
							this.Gauge.Current = unisonPoint;
							this.Gauge.Max = Const.MAX_UNISON_POINT;
						}
					}
				}
			}
		}	
	}
}
