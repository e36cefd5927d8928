/*
 * Keeps the two sides' standing-position markers (player and opponent) in sync with the scene each
 * frame while a PvP battle is running. The single live instance registers itself in Awake and
 * clears itself in OnDestroy. Initialize copies the serialized marker arrays into working lists,
 * prepares each marker for its side and turns on per-frame updating. Dispose turns updating off,
 * disposes every marker and empties both lists, so later Update calls do nothing until Initialize
 * runs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

namespace Battle.Pvp
{
	public class CircleController : MonoBehaviour
	{
		//--------------------------------------------------------------------------------------------------------------
		//	BattleProperty
		//--------------------------------------------------------------------------------------------------------------

		#region Serialize members
		
		#endregion Serialize members

		#region Non-Serialized members
		[SerializeField] protected StandingPosition[] PlayerStandingPositions;
		[SerializeField] protected StandingPosition[] OpponentStandingPositions;

		/// <summary>
		/// Static handle exposed through Instance; it is null before Awake and after OnDestroy.
		/// </summary>
		protected static CircleController mInstance = null;

		/// <summary>
		/// Gate for Update, so markers are only touched between Initialize and Dispose.
		/// </summary>
		protected bool mUpdate = false;

		protected PvpController mController = null;
		
		/// <summary>
		/// Working copies of the serialized arrays; they start empty, so Update or Dispose before
		/// Initialize has nothing to iterate.
		/// </summary>
		protected List<StandingPosition> mPlayerStandingPositionList = new List<StandingPosition>();
		protected List<StandingPosition> mOpponentStandingPositionList = new List<StandingPosition>();
		#endregion Non-Serialized members

		//--------------------------------------------------------------------------------------------------------------
		//	Accessor
		//--------------------------------------------------------------------------------------------------------------

		#region Accessor
		public static CircleController Instance { get { return mInstance; } }
		#endregion Accessor

		//--------------------------------------------------------------------------------------------------------------
		//	Unity/MonoBehaviour event method
		//--------------------------------------------------------------------------------------------------------------
		
		#region Unity/MonoBehaviour event method
		protected void Awake()
		{
			mInstance = this;
		}

		protected void Start()
		{
		}

		protected void OnDestroy()
		{
			Dispose();
			// Runs after Dispose, so Instance stays valid while the markers are torn down.
			mInstance = null;
		}

		protected void Update()
		{
			if (mUpdate)
			{
				// Each marker is matched again every frame, player side first, then opponent side.
				mPlayerStandingPositionList.ForEach((p) => { p.EffectMatchPosition(); });
				mOpponentStandingPositionList.ForEach((p) => { p.EffectMatchPosition(); });
			}
		}
		#endregion Unity/MonoBehaviour event method

		//--------------------------------------------------------------------------------------------------------------
		//	public/internal
		//--------------------------------------------------------------------------------------------------------------
		#region public/internal
		/// <summary>
		/// コントローラを初期化する
		/// </summary>
		public void Initialize(PvpController controller)
		{
			// ToList builds a new list, so clearing it in Dispose leaves the serialized arrays
			// intact; true marks the player side and false marks the opponent side.
			mPlayerStandingPositionList = PlayerStandingPositions.ToList();
			mPlayerStandingPositionList.ForEach((p) => { p.Initialize(true); });
			mOpponentStandingPositionList = OpponentStandingPositions.ToList();
			mOpponentStandingPositionList.ForEach((p) => { p.Initialize(false); });

			// Update starts iterating only after both lists are ready.
			mUpdate = true;
			mController = controller;
		}

		/// <summary>
		/// コントローラを破棄する
		/// </summary>
		public void Dispose()
		{
			mController = null;
			// Updating stops before the markers are disposed, so no frame touches a disposed
			// marker. A second call, such as the one from OnDestroy, finds empty lists and
			// disposes nothing twice.
			mUpdate = false;

			ClearStandingPositionList(mPlayerStandingPositionList);
			ClearStandingPositionList(mOpponentStandingPositionList);
		}
		#endregion public/internal

		//--------------------------------------------------------------------------------------------------------------
		//	protected/private
		//--------------------------------------------------------------------------------------------------------------
		#region protected/private
		protected void ClearStandingPositionList(List<StandingPosition> list)
		{
			// Every entry is disposed before the list is emptied.
			for (int i = 0; i < list.Count; ++i)
			{
				var p = list[i];
				p.Dispose();
			}
			list.Clear();
		}
		#endregion protected/private
	}
}
