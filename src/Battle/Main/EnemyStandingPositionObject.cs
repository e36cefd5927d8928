using UnityEngine;

namespace Battle.Main
{
	/// <summary>
	/// 敵の立ち位置. The object of the field under which the field enemy's character is placed.
	/// </summary>
	public class EnemyStandingPositionObject : MonoBehaviour
	{
	}
}
