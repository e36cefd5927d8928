/*
 * Stretches a sprite between two points. SetLine centres it at their midpoint, sets its width to
 * the distance rounded up, and rotates it about z to the angle from a to b; height is left
 * unchanged. Awake must run before SetLine so the sprite is cached.
 */
using UnityEngine;

[RequireComponent( typeof( UIBasicSprite ) )]
public class QuestMapLine : MonoBehaviour
{
	private UIBasicSprite mBasicSprite;

	/// <summary>
	/// ２点間を線にする
	/// </summary>
	public void SetLine( Vector2 a, Vector2 b )
	{
		// 線の座標を線の中心に置く
		var pos = ( a + b ) / 2;
		var localPosition = transform.localPosition;
		localPosition.x = pos.x;
		localPosition.y = pos.y;
		transform.localPosition = localPosition;

		// ２点間の座標
		Vector2 vec = b - a;

		// ２点間の距離を線の長さに設定する
		mBasicSprite.width = Mathf.CeilToInt( vec.magnitude );

		// 角度を線の回転に設定する
		float angle = Mathf.Atan2( vec.y, vec.x ) * Mathf.Rad2Deg;
		// Atan2 gives the angle from +x in -180 to 180 degrees; a=(0,0), b=(0,10) gives 90.
		transform.rotation = Quaternion.Euler( 0f, 0f, angle );
	}

	/// <summary>
	/// 情報を取得する
	/// </summary>
	void Awake()
	{
		mBasicSprite = GetComponent<UIBasicSprite>();
	}
}
