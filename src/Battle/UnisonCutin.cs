/*
 * Drives the unison cut-in: Awake registers the static Instance and caches the Animator, image
 * slots are filled from player data, Show sets the trigger and start time, and IsFinished polls
 * for the end. OnDestroy clears textures and the static reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniLinq;

using Battle.Main;
using Action = System.Action;

namespace Battle
{
	public class UnisonCutin : MonoBehaviour
	{
		[SerializeField]
		protected UITexture[] Images;

		protected static UnisonCutin mUnisonCutin;
		protected Animator mAnimator;
		protected float mAnimStartTime;
		protected bool mIsRequestedFrame;

		public static UnisonCutin Instance { get { return mUnisonCutin; } }

		public Animator Amimator { get { return mAnimator; } }

		public void Awake()
		{
			mUnisonCutin = this;

			ClearImages();

			mAnimator = gameObject.GetComponent<Animator>();
			mIsRequestedFrame = false;
		}

		public void OnDestroy()
		{
			mAnimator = null;
			ClearImages();
			mUnisonCutin = null;
		}

		public void SetAnimationEventCallback(System.Action<GameObject, string> action)
		{
			var dispather = GetComponent<AnimationEventDispather>();
			if (null != dispather)
			{
				dispather.SetCallback(null, action);
			}
		}

		protected void ClearImages()
		{
			Images.Where(i => null != i).ToList().ForEach(i => { i.mainTexture = null; });
		}

		public void UpdateImages(List<PlayerStatus> players)
		{
			var count = players.Count;
			for ( var i = 0 ; i < count ; i++ )
			{ 
				// Slots are indexed by player Id, so each Id must be a valid index into Images;
				// players off the field get no texture.
				Images[players[i].Id].mainTexture = players[i].IsOnField ? players[i].UnisonCutInImage : null;
			}
		}

		public void Show(List<Battle.Pvp.CharacterAbstract> players)
		{
			// At least one character must be alive, or First throws; that character's side picks
			// the trigger.
			bool isPlayer = players.First(c => c.IsAlive).IsPlayer;

			var count = players.Count;
			for (var i = 0; i < count; i++)
			{
				Images[i].mainTexture = (players[i].IsAlive && !players[i].IsLockAttack) ? players[i].UnisonCutInImage : null;
			}

			mIsRequestedFrame = true;

			mAnimator.SetTrigger(isPlayer ? "Cutin2" : "Cutin3");
			mAnimStartTime = Time.time;

			// The flag stays set until the first later update tick, so IsFinished is false on the
			// request frame.
			Observable.EveryUpdate().Take(1).Subscribe(_ => mIsRequestedFrame = false);
		}

		public UITexture[] GetImages()
		{
			return Images;
		}
		
		public bool IsFinished()
		{
			// For example, a 1.5 s state is finished once more than 1.5 s have passed since Show.
			return !mIsRequestedFrame && (Time.time - mAnimStartTime) > mAnimator.GetCurrentAnimatorStateInfo(0).length;
		}
	}
}
