/*
 * Plays a one-shot animator trigger at another object's position. Once the animator's current
 * state has run for its full length, it returns itself to the damage effect pool of the main or
 * PvP battle scene and deactivates. Awake must run before Show, because Show uses the animator
 * cached there.
 */
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// ダメージエフェクト処理のクラス.
	/// </summary>
	public class DamageEffect : MonoBehaviour
	{
		protected Animator mAnimator;
		protected float mStartTime;
		protected bool mIsRunnung;

		/// <summary>
		/// Unity初期化.
		/// </summary>
		protected void Awake()
		{
			mAnimator = GetComponent<Animator>();
			mIsRunnung = false;
		}

		/// <summary>
		/// ダメージ処理開始.
		/// </summary>
		public void Show(string trigger, GameObject parent)
		{
			Vector3 position = parent.transform.position;
			gameObject.transform.position = position;
			mAnimator.SetTrigger(trigger);
			mStartTime = Time.time;
			mIsRunnung = true;
		}

		/// <summary>
		/// フレーム更新.
		/// </summary>
		protected void Update()
		{
			if (mIsRunnung)
			{
				float animeLength = mAnimator.GetCurrentAnimatorStateInfo(0).length;
				// A state length of 0 is never treated as finished, so the effect waits until the
				// animator reports a nonzero length for layer 0.
				if (animeLength != 0.0f && Time.time - mStartTime >= animeLength)
				{
					if (BattleContext.Contents == BattleContext.ContentType.MAIN)
					{
						BattleMainScene.Instance.DamageEffectManager.FreeObject(this);
					}
					else
					{
						BattlePvpScene.Instance.DamageEffectManager.FreeObject(this);
					}
					mIsRunnung = false;
					// The running flag is cleared first, so the object is freed once and then
					// hidden until the next Show.
					gameObject.SetActive(false);
				}
			}
		}
	}
} // end namespace Battle
