/*
 * Shows a current and a maximum round count as two-digit sprite numbers. For example, max 12 and
 * current 3 select digit sprites 1 and 2, then 0 and 3; larger values show only their last two
 * digits.
 */
using UnityEngine;

namespace Battle
{
	public class RoundNumber : MonoBehaviour
	{
		[SerializeField]
		public UISprite	mMaxCountTensPlaceSprite;
		[SerializeField]
		public UISprite	mMaxCountOnesPlaceSprite;
		[SerializeField]
		public UISprite	mCurrentCountTensPlaceSprite;
		[SerializeField]
		public UISprite	mCurrentCountOnesPlaceSprite;

		public void SetRoundNumber(int maxCount, int currentCount)
		{
			mMaxCountTensPlaceSprite.spriteName = string.Format("Battle_Start_number_{0}", maxCount / 10 % 10);
			mMaxCountOnesPlaceSprite.spriteName = string.Format("Battle_Start_number_{0}", maxCount / 1 % 10);
			mCurrentCountTensPlaceSprite.spriteName = string.Format("Battle_Start_number_{0}", currentCount / 10 % 10);
			mCurrentCountOnesPlaceSprite.spriteName = string.Format("Battle_Start_number_{0}", currentCount / 1 % 10);
		}
	}
}
