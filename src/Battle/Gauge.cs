/*
 * Displays a value as a fill ratio of Current over Max on a sprite, or on a texture if there is no
 * sprite, with an optional back bar that trails behind decreases.
 */
using UnityEngine;

namespace Battle
{
	public class Gauge : MonoBehaviour
	{
		[SerializeField]
		public UISprite BarSprite;
		
		[SerializeField]
		public UITexture BarTexture;
		
		[SerializeField]
		public UISprite BarBackSprite;

		[SerializeField]
		public UILabel Label;

		private float mCurrent;
		private float mBackCurrent;
		private float mMax;
		private bool mVisible = true;

		public float Max
		{
			get
			{
				return mMax;
			}
			set
			{
				mMax = value;
			}
		}

		public float Current
		{
			get
			{
				return mCurrent;
			}
			set
			{
				mCurrent = value;

				if (null != BarSprite)
				{
					BarSprite.fillAmount = mCurrent / mMax;
				}
				else if (null != BarTexture)
				{
					BarTexture.fillAmount = mCurrent / mMax;
				}
			}
		}

		public void SetValue(float current, float max)
		{
			// Max is set first because the Current setter computes the fill from it.
			Max = max;
			Current = current;
		}

		public bool Visible
		{
			get
			{
				return mVisible;
			}
			set
			{
				gameObject.SetActive(value);
				mVisible = value;
			}
		}

		public void Update()
		{
			//BackSpriteが存在した場合の処理（HPゲージ）
			if (null != BarBackSprite)
			{
				if (mCurrent < mBackCurrent)
				{
					// Drains a quarter of Max per second. With Max 100 and Current falling from 80
					// to 40, the back bar takes 1.6 s to catch up; increases snap at once.
					mBackCurrent -= mMax * 0.25f * Time.deltaTime;
				}

				if (mBackCurrent < mCurrent)
				{
					mBackCurrent = mCurrent;
				}

				BarBackSprite.fillAmount = mBackCurrent / mMax;
			}

		}

	}
}
