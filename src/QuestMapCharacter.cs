/*
 * Walks a character along the quest map parts, one neighbouring part at a time. OnInitNumber snaps
 * it onto a part and sets Idle. OnNumber and SetMoveCharacter set a target and switch to Move.
 * Update then steps toward the next part in the target's direction each frame, and plays a stop
 * sound on reaching the target. Both indices stay at -1 until OnInitNumber places the character on
 * a part.
 */
using UnityEngine;


/// <summary>
/// クエストマップ上のキャラクター。
/// </summary>
public class QuestMapCharacter : MonoBehaviour
{

	public enum State
	{
		Idle,
		Move,
	}

	[SerializeField]
	private QuestMap Map;                               // クエストマップ（外から）

	[SerializeField]
	private float Speed = 1f;                           // 移動スピード

	private int AddY;                                   // キャラクターのY方向の調整

	private int mNowPartsNumber = -1;                   // 現在のマップ地点
	private int mTargetPartsNumber = -1;                // 次のマップ地点
	private State mState = State.Idle;					// 状態


	// 次のマップ地点
	public int targetPartsNumber { get { return mTargetPartsNumber; } }

	// 現在のマップ地点
	public int nowPartsNumber { get { return mNowPartsNumber; } }

	// 状態
	public State state { get { return mState; } }

	// 移動スピード
	public float v { get { return Speed; } }



	/// <summary>
	/// キャラクターを移動する。
	/// </summary>
	/// <param name="partsNumber">次に移動したいマップ地点</param>
	public void SetMoveCharacter( int partsNumber )
	{
		// In Idle, a request for the current part is ignored. In Move, a new target usually just
		// replaces the old one, but a reversal also shifts the current index first.
		switch ( mState )
		{
			// 待機モード
			case State.Idle:
				// 地点が異なっていたら
				if ( partsNumber != mNowPartsNumber )
				{
					// 目的地設定
					mTargetPartsNumber = partsNumber;
					// 移動モードに
					mState = State.Move;
				}
				break;
			// 移動モード
			case State.Move:
				// 現在地から次のパーツに向かっているかどうか
				if ( partsNumber - mNowPartsNumber >= 0 && mTargetPartsNumber - mNowPartsNumber < 0 )
				{
					mNowPartsNumber--;
				}
				else if ( partsNumber - mNowPartsNumber <= 0 && mTargetPartsNumber - mNowPartsNumber > 0 )
				{
					// Mirror case: heading up but sent to a lower or equal part, so the part just
					// left becomes the next step.
					mNowPartsNumber++;
				}

				// 次の地点を指定する
				mTargetPartsNumber = partsNumber;
				break;
		}
	}

	/// <summary>
	/// キャラクターを動かす
	/// </summary>
	void Update()
	{
		if ( mState == State.Move )
		{
			if ( mNowPartsNumber < mTargetPartsNumber )
			{
				// 戦場がある位置までキャラクターを移動
				MoveCharacter( mNowPartsNumber + 1 );
			}
			else if ( mNowPartsNumber > mTargetPartsNumber )
			{
				// 戦場がある位置までキャラクターを移動
				MoveCharacter( mNowPartsNumber - 1 );
			}
		}
	}

	/// <summary>
	/// クエストマップ番号が変更されたイベント。
	/// 新しいクエストマップ番号
	/// </summary>
	public void OnNumber( int number )
	{
		SetMoveCharacter( number );
	}

	/// <summary>
	/// 現在のクエストマップがページに移った際、マップ番号が変わらないイベント。
	/// </summary>
	public void OnInitNumber( int number )
	{
		// Snaps both indices and the x/y position onto the part and cancels any move in progress;
		// z is kept.
		mNowPartsNumber = number;
		mTargetPartsNumber = number;
		var parts = Map.parts[number];
		
		var position = transform.position;
		var partsPosition = parts.transform.position;
		position.x = partsPosition.x;
		position.y = parts.transform.position.y + AddY;
		transform.position = position;
		mState = State.Idle;
	}



	/// <summary>
	/// 戦場がある位置までキャラクターを移動。
	/// </summary>
	private void MoveCharacter( int nextPartsIndex )
	{
		// パーツの取得
		var parts = Map.parts[nextPartsIndex];

		// 移動値の算出
		var nowPosition = transform.position;
		// Casting to Vector2 drops z, so only x/y distance counts.
		Vector2 vec = ( parts.transform.position - nowPosition );
		Vector2 nor = vec.normalized;
		var length = vec.magnitude;
		// Remaining distance after this frame's step of Speed units per second; e.g. 10 units away
		// at Speed 1 with a 0.02 s frame leaves 9.98.
		length -= Time.deltaTime * Speed;

		// 次の座標に到達した？
		if ( length <= 0f )
		{
			// Arriving at a part that is not the target keeps the Move state, so the next frame
			// heads for the following part.
			mNowPartsNumber = nextPartsIndex;
			// 目的の座標に到着したかの判定
			if ( mNowPartsNumber == mTargetPartsNumber )
			{
				// 停止時SE再生
				SoundManager.Play( SoundID.SE_0017, false, 2 );
				// 目標座標と一致したタイミングでステートを待機に遷移
				mState = State.Idle;
			}
			// Clamping to zero puts the character exactly on the part instead of overshooting it.
			length = 0f;
		}

		// 移動値の算出
		var pos = parts.transform.position;
		// The position is rebuilt backward from the part along the direction, exactly the
		// remaining length away.
		nowPosition.x = pos.x - length * nor.x;
		nowPosition.y = parts.transform.position.y - length * nor.y + AddY;
		transform.position = nowPosition;
	}
}
