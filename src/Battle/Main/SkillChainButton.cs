/*
 * Shows the unison points on labels and a gauge, and marks the skill-chain button as ready when
 * the points reach the maximum and nothing blocks actions. Readiness plays a particle effect and
 * fades in an attack label, and clicks are forwarded to the scene.
 */
using System;
using UnityEngine;
using UniRx;
namespace Battle.Main
{
	public class SkillChainButton : BattleMainListener
	{
		[SerializeField] public UILabel CurrentLabel;
		[SerializeField] public UILabel MaxLabel;
		[SerializeField] public Gauge Gauge;
		[SerializeField] public ParticleSystem FxSkillChainFull;
		[SerializeField] public UISprite AttackLabel;
		protected UIButton mButton;
		protected bool mButtonFlag;
		protected UniRx.CompositeDisposable mEventResources=new UniRx.CompositeDisposable();

		public void Start()
		{
			// Starts with empty labels, an invisible attack label and the effect stopped; the
			// callback fills these on its first run.
			CurrentLabel.text = string.Empty;
			MaxLabel.text = string.Empty;
			mButton = transform.GetComponent<UIButton>();
			mButton.isEnabled = true;
			Color alpha = AttackLabel.color;
			alpha.a = 0.0f;
			AttackLabel.color = alpha;
			mButtonFlag = false;
			FxSkillChainFull.Stop();

		}

		public IDisposable StartListening()
		{
			 return StartListening(
				(BattleMainScene main) =>
				{
					int current = main.UnisonPoints;
					int max = main.MaxUnisonPoints;

					// Ready needs current at or above max, the game running, and no enemy jump,
					// action lock or UI block. The isStopped and isPlaying checks keep the
					// particle from restarting on every run.
					if( max <= current &&
					    main.IsJumpingEnemy == false && 
					    main.GameStatus == BattleMainScene.GameState.ON_GAME &&
					    !main.IsLockAction &&
						!main.IsBlockUI)
					{
						mButtonFlag = true;
						main.EnebleSkillChainButtonMask();
						if(FxSkillChainFull.isStopped)
						{
							FxSkillChainFull.Play();
						}
					}
					else
					{
						mButtonFlag = false;
						if(FxSkillChainFull.isPlaying)
						{
							FxSkillChainFull.Stop();
						}
					}

					CurrentLabel.text = current.ToString();
					MaxLabel.text = max.ToString();


					Gauge.Current = current;
					Gauge.Max = max;


					
					Color alpha = AttackLabel.color;
					if(mButtonFlag)
					{
						if(alpha.a < 1.0f)
						{
							// The label alpha moves 0.1 per run rather than per second, so a full
							// fade takes about ten runs.
							alpha.a += 0.1f;
							AttackLabel.color = alpha;
						}
					}
					else
					{
						if(0.0f < alpha.a)
						{
							alpha.a -= 0.1f;
							AttackLabel.color = alpha;
						}
					}
				}
			).AddTo(mEventResources);
		}
		public void OnClick()
		{
			BattleMainScene main = BattleMainScene.Instance;
			// The request is sent without checking mButtonFlag.
			main.RequestSkillChain();
		}

		public void OnDestroy()
		{
			mEventResources.Dispose();
			mEventResources.Clear();
		}

	}
}
