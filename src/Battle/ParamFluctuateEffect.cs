/*
 * Plays an Animator-triggered effect at a parent's position. Once the triggered animation has
 * finished, it returns the effect to the current scene's pool and deactivates it.
 */
using UnityEngine;
using UniLinq;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using Action = System.Action;

namespace Battle
{
	public class ParamFluctuateEffect : MonoBehaviour
	{
		protected Animator mAnimator;
		
		protected void Awake()
		{
			mAnimator = GetComponent<Animator>();
		}
		
		public void Show(string trigger, GameObject parent)
		{
			mAnimator.SetTrigger(trigger);
			
			if(parent != null)
			{
				gameObject.transform.position = parent.transform.position;
			}

			// Waits until the trigger is consumed, drops the first state seen after that, and ends
			// on the next state change, one frame later.
			this.UpdateAsObservable()
				.SkipWhile(_ => mAnimator.GetBool(trigger))
				.Select(_ => mAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash)
				.DistinctUntilChanged()
				.Skip(1)
				.Take(1)
				.DelayFrame(1, FrameCountType.Update)
				.Subscribe(_ =>
				{
					if(BattleContext.Contents == BattleContext.ContentType.PVP)
					{
						BattlePvpScene.Instance.ParamFluctuateEffectManager.FreeObject(this);
					}
					else
					{
						BattleMainScene.Instance.ParamFluctuateEffectManager.FreeObject(this);
					}

					gameObject.SetActive(false);
				});
		}
	}
}
