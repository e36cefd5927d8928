/*
 * Holds inspector-set animator controllers beside an enum naming three animation kinds.
 */
using UnityEngine;

namespace Battle.Pvp {
	internal class AnimatorContainer : MonoBehaviour  {
		public enum AnimType {
			NORMAL , 
			PVP_PLAYER ,  
			PVP_OPPONENT ,  
		}

		[SerializeField]
		public RuntimeAnimatorController[] Controllers;
	}
}
