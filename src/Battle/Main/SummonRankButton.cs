/*
 * Shows the summon level and the next rank-up cost. It switches the button sprite between normal,
 * pressed and gray depending on whether a rank-up is affordable and actions are open. At the
 * maximum level the cost is replaced by a max label.
 */
using System;
using UnityEngine;
using UniRx;
namespace Battle.Main
{
	public class SummonRankButton : BattleMainListener 
	{
		/// <summary>
		/// Index 0 is the normal sprite, 1 the pressed sprite and 2 the gray sprite.
		/// </summary>
		protected readonly string[] mSpriteNames = new string[3]{"button_kizuna","button_kizuna_on","button_kizuna_gray"};
		[SerializeField] public Numerics LvLabel;
		[SerializeField] public UISprite CostTextLabel;
		[SerializeField] public Numerics CostLabel;
		[SerializeField] public UISprite MaxTextLabel;
		[SerializeField] public ParticleSystem[] FxSummonRankUp;
		protected UIButton mButton;
		protected bool mIsTapping;
		protected UISprite mSprite;
		protected UniRx.CompositeDisposable mEventResources=new UniRx.CompositeDisposable();
		public void Awake()
		{
			LvLabel.Text = string.Empty;
			CostLabel.Text = string.Empty;
			mButton = transform.GetComponent<UIButton>();
			mButton.isEnabled = true;
			mSprite = GetComponent<UISprite>();
		}
		public IDisposable StartListening()
		{
			return StartListening(
				(BattleMainScene main) => {
					int cost = main.NextSummonCost;
					// Reaching the maximum level also counts as available here, even when the cost
					// cannot be paid.
					if(cost <= main.SummonPoints || main.SummonLevel == main.MaxSummonLevel)
					{
						if( !main.IsLockAction && 
							main.GameStatus == BattleMainScene.GameState.ON_GAME &&
							!main.IsJumpingEnemy &&
							!main.IsBlockUI)
						{
							// While the button is held the pressed sprite is kept; after release,
							// the next run restores the normal sprite.
							if(mIsTapping == false)
							{
								mSprite.spriteName =  mSpriteNames[0];
							}
							main.EnebleSummonRankButtonMask();
						}
						else
						{
							mSprite.spriteName =  mSpriteNames[2];
						}
					}
					else
					{
						mSprite.spriteName =  mSpriteNames[2];
					}

					LvLabel.Text = main.SummonLevel.ToString();
					if(main.SummonLevel == main.MaxSummonLevel)
					{
						// The enabled check makes the swap to the max label happen only once.
						if(MaxTextLabel.enabled == false)
						{
							CostLabel.Disable();
							CostTextLabel.enabled = false;
							MaxTextLabel.enabled = true;
						}
					}
					else
					{
						CostLabel.Text = cost.ToString();
					}
				}
			).AddTo(mEventResources);
		}
		public void ShowEffect()
		{
			foreach(ParticleSystem fx in FxSummonRankUp)
			{
				fx.Play();
			}
		}
		protected void OnPress()
		{
			// Flips on every call, so calls alternate between press and release. Only a button
			// showing the normal sprite switches to pressed.
			mIsTapping = !mIsTapping;
			if(mIsTapping == true && mSprite.spriteName == mSpriteNames[0])
			{
				mSprite.spriteName = mSpriteNames[1];
			}
		}
		public void OnDestroy()
		{
			mEventResources.Dispose();
			mEventResources.Clear();
		}

	}
}
