/*
 * Base behaviour for battle characters: it lets all child sprites be layered by one depth offset,
 * runs a per-frame callback that pauses while the battle menu is open, and holds a queued state
 * change. Subclasses call Initialize, then register motion key names and per-state delegates, both
 * indexed by status value. ChangeState only queues mNextStatus; the subclass loop applies it once
 * mCanChangeStatus is set.
 */
using UnityEngine;
using UniRx;
using System;

namespace Battle.Main
{
	public class BattleObject : MonoBehaviour
	{
		protected CompositeDisposable mEventResources = new CompositeDisposable();

		protected int mId;

		/// <summary>
		/// Requested state; it becomes mStatus only when the subclass loop sees mCanChangeStatus
		/// set and the two values differ.
		/// </summary>
		protected int mNextStatus;
		protected int mStatus;
		protected bool mCanChangeStatus;
		protected float mPoisonDamageTemp;

		protected bool mIsLockAttack;
		protected float mBlindMissRate;
		protected bool mIsFourceChangeStatus;



		protected Animator mAnimator;

		protected float mAnimStartTime;

		protected CommonStatus mCharacterStatus;
		public CommonStatus CharacterStatus { get { return mCharacterStatus; } }

		protected string[] mKeyNameList;

		protected UISprite[] mSprites;
		/// <summary>
		/// Depth of each sprite at Awake, in mSprites order, so UpdateDepth offsets from these
		/// values instead of stacking offsets.
		/// </summary>
		protected int[] mBaseDepthValues;

		protected Action<BattleMainScene, bool>[] mStateDelegateList;

		protected void Awake()
		{
			UISprite[] sprites = mSprites = GetComponentsInChildren<UISprite>();
			int length = sprites.Length;
			int[] baseDepthValues = new int[length];
			for(int i = 0; i < length; i++) baseDepthValues[i] = sprites[i].depth;
			mBaseDepthValues = baseDepthValues;
		}

		public void StartListening(Action<BattleMainScene> action)
		{
			// Calls action once per frame with the scene singleton and skips frames while its menu
			// is open. The subscription is kept in mEventResources, so StopListening and OnDestroy
			// end it.
			Observable.EveryUpdate()
				.Select(_ => BattleMainScene.Instance)
				.Where(i => !i.IsMenuOpen)
				.Subscribe(i =>
				{
					action(i);
				}).AddTo(mEventResources);
		}

		public void StopListening()
		{
			mEventResources.Dispose();
			mEventResources.Clear();
		}

		public void ChangeState(int status)
		{
			mNextStatus = status;
		}

		public void FourceChangeState(int status)
		{
			mNextStatus = status;
			mCanChangeStatus = true;
		}

		public void UpdateDepth(int depth)
		{
			UISprite[] sprites = mSprites;
			int length = sprites.Length;
			int[] baseDepthValues = mBaseDepthValues;
			// Example: a sprite authored at depth 3 gets 163 for offset 160, and a later call with
			// 170 gives 173, not 333.
			for (int i = 0; i < length; i++) sprites[i].depth = baseDepthValues[i] + depth;
		}
		
		public virtual void OnDestroy()
		{
			StopListening();
			if(null != mCharacterStatus) mCharacterStatus.Controller = null;
		}

		protected virtual void Initialize(int initStatus, CommonStatus status, BattleObject controller)
		{
			status.LastAttackTime = Time.time;
			status.Controller = controller;
			status.IsOnField = true;
			status.Status = -1;
			mAnimator = this.transform.GetComponent<Animator>();
			mAnimator.updateMode = AnimatorUpdateMode.Normal;
			
			mCharacterStatus = status;
			
			//アニメーション状態初期化
			mCanChangeStatus = true;
			ChangeState(initStatus);
			// With mStatus at -1 after queuing, the first update sees it differ from mNextStatus
			// and runs the transition that fires the first animation trigger.
			mStatus = -1;
		}

		protected void SetMotionKeyNameList(string[] list)
		{
			mKeyNameList = list;
		}

		protected void SetStateDelegateList(Action<BattleMainScene, bool>[] list)
		{
			mStateDelegateList = list;
		}

		protected string GetMotionKeyName(string name, int param0 = 0)
		{
			// Example: "Hit{0}\r\n" with param0 2 becomes "Hit2".
			if((-1 != name.IndexOf("{0}")))
			{
				name = string.Format(name, param0);
			}
			return name.TrimEnd().Replace("\r", string.Empty).Replace("\n", string.Empty);
		}

		protected string GetMotionKeyName(int state, int param0 = 0, int param1 = 0)
		{
			string name = mKeyNameList[state];
			// One pass fills {0} with param0 and {1} with param1.
			if((-1 != name.IndexOf("{0}")) || (-1 != name.IndexOf("{1}")))
			{
				name = string.Format(name, param0, param1);
			}
			return name;
		}
	}
}
