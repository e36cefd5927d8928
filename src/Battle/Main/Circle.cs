using System.Collections.Generic;
using UnityEngine;
using UniLinq;

namespace Battle.Main
{
	/// <summary>
	/// 出陣フィールドの円. Holds the six standing positions of the field, in the order of their
	/// ids (0_Behind ... 5_Behind), so a position id indexes StandingPositionList.
	/// </summary>
	public class Circle : MonoBehaviour
	{
		protected List<StandingPosition> mStandingPositionList;

		/// <summary>
		/// Gathered on first use rather than in Awake, because each StandingPosition reads its id
		/// from its name in its own Awake.
		/// </summary>
		public List<StandingPosition> StandingPositionList
		{
			get
			{
				if (null == mStandingPositionList)
				{
					mStandingPositionList = GetComponentsInChildren<StandingPosition>(true).OrderBy(s => s.Id).ToList();
				}
				return mStandingPositionList;
			}
		}
	}
}
