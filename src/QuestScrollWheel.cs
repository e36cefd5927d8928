/*
 * Scrolls a wheel of area banners by touch drag, mouse drag or an automatic target. It keeps the
 * banner contents, map character and background in step with the selected area index. Update reads
 * input only while drawing is on, turns vertical movement inside a screen band into a speed, and
 * tilts a dial object that springs back on release. Motion is a state (Up, Down or None) plus a
 * 0-to-1 rate that slides each banner between neighbouring start positions; passing halfway
 * changes the index and notifies the listeners. Init must follow Awake, because it fills the
 * position array that Awake allocates.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// クエストシーンのスクロールホイール
/// </summary>
public class QuestScrollWheel : MonoBehaviour
{
	private enum State
	{
		None,
		Up,
		Down,
	}

	/// <summary>
	/// Speed lost at each index change during a free, non-target scroll.
	/// </summary>
	static private readonly float WheelFriction = 5f;
	/// <summary>
	/// Speed at or below which a released free scroll stops.
	/// </summary>
	static private readonly float WheelStopV = 5f;
	/// <summary>
	/// Reference DPI that drag deltas are scaled against, so the same physical drag gives similar
	/// speed on any screen.
	/// </summary>
	static private readonly float BaseDpi = 326f;
	static private readonly float TouchWheelV = 0.15f;
	static private readonly float MouseWheelV = 0.5f;
	/// <summary>
	/// Furthest the rate may run past the first or last area.
	/// </summary>
	static private readonly float LimitWheelRate = 0.25f;
	/// <summary>
	/// Speed used by SetTarget for automatic scrolling.
	/// </summary>
	static private readonly float AutoV = 4f;
	/// <summary>
	/// Screen-height fractions from the bottom that bound where a press may start a drag.
	/// </summary>
	static private readonly float ScrollTopRate = 0.435f;
	static private readonly float ScrollBottomRate = 0.125f;
	/// <summary>
	/// Degrees of rotation per unit of dial value.
	/// </summary>
	static private readonly float RatateObjectOffset = 1f;
	/// <summary>
	/// A flick is a release within 0.3 s. FlickRange is compared with sqrMagnitude, so the distance
	/// threshold is 4 units.
	/// </summary>
	static private readonly float FlickTime = 0.3f;
	static private readonly float FlickRange = 16f;
	/// <summary>
	/// The dial value is clamped to ±40 while pressed and returns toward 0 at 200 per second after
	/// release.
	/// </summary>
	static private readonly float MaxTouchDial = 40f;
	static private readonly float DialReturnV = 200f;

	[SerializeField] private QuestAreaBanner[] Banners; // 戦場バナー（外から）
	[SerializeField] private QuestAreaBanner InitActiveBanner; // 最初に活動中の戦場バナー（外から）
	[SerializeField] private GameObject RotateObject;   // 回転オブジェクト（外から）

	/// <summary>
	/// Last y for each tracked finger id; the mouse uses key 0. A finger is tracked only when its
	/// press began inside the band.
	/// </summary>
	private Dictionary<int, float> mOldTouchY = new Dictionary<int, float>();

	private State mState = State.None; // 現在の状態
	private Vector3[] mInitPositions;   // バナーたちの初期位置
	private float mRate; // 現在の進み具合（０～１）
	private float mV;    // 速度
	private int mNumber; // どの戦場（０～の数字）
	private int mInitActiveNumber; // 最初に活動中の戦場の番号（０～の数字）
	/// <summary>
	/// Banner slot shift of -1, 0 or 1, used once the current step has already changed the index.
	/// </summary>
	private int mOffset = 0;    // オフセット値

	private QuestMapCharacter mapCharacter; // マップキャラクター
	private QuestBackground background; // 背景
	private Quest.AreaData[] mInfos;    // 戦場データ
	/// <summary>
	/// Set by SetTarget; any press or drag resets it to -1.
	/// </summary>
	private int mTargetNumber = -1; // 目標の戦場　－１だと何もせず。
	private bool mIsDraw = false;   // 描くかどうか

	private float mDialY; // 円盤の角度

	private float mStartTouchTime;  // フリック判定用、スワイプ開始時の時間
	private Vector2 mStartTouchPosition;    // フリック判定用、スワイプ開始時の座標

	/// <summary>
	/// Returns the banner fixed in the inspector as active, not one chosen by scrolling.
	/// </summary>
	public QuestAreaBanner areaBannerActive { get { return InitActiveBanner; } }

	/// <summary>
	/// 描くかどうかをセットします
	/// </summary>
	public void SetIsDraw( bool isDraw )
	{
		mIsDraw = isDraw;
		if ( isDraw )
		{
			// init is the first slot that holds an area: with active slot 3 and index 1, slots 2
			// through count+1 are shown.
			int init = mInitActiveNumber - mNumber;
			for ( int i = 0; i < Banners.Length; i++ )
			{
				if ( ( init <= i ) && ( i < mInfos.Length + init ) )
				{
					Banners[i].gameObject.SetActive( true );
				}
				else
				{
					Banners[i].gameObject.SetActive( false );
				}
			}
			// バナー情報更新
			SetNumber();
		}
		else
		{
			// 戦場バナーを非アクティブにする
			foreach ( var banner in Banners )
			{
				banner.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// 戦場バナーをスクロールする
	/// </summary>
	/// <param name="v">移動量</param>
	public void MoveBanner( float v )
	{
		// 上にホイールが回って、現在の状態が下ならば
		if ( v > 0 )
		{
			// 上移動 セット
			SetUp();
			// Speed is stored unsigned; the state carries the direction.
			mV = v;
		}
		// 下にホイールが回って、現在の状態が上ならば
		else if ( v < 0 )
		{
			// 下移動 セット
			SetDown();
			mV = -v;
		}
		else
		{
			// A zero delta keeps the current state and only zeroes the speed.
			mV = 0f;
		}
	}

	/// <summary>
	/// 戦場データを初期化する
	/// </summary>
	/// <param name="infos">戦場データ</param>
	public void Init( Quest.AreaData[] infos )
	{
		mInfos = infos;
		background = FindObjectOfType<QuestBackground>();
		mapCharacter = FindObjectOfType<QuestMapCharacter>();

		// マップのデータを初期化する
		mNumber = 0;
		SetStop();

		// バナーの情報を初期化する
		mInitActiveNumber = Banners.Length;
		// mInitActiveNumber stays at Banners.Length when InitActiveBanner is not in Banners.
		for ( int i = 0; i < Banners.Length; i++ )
		{
			// Rest positions are captured here, so the banners must sit in their starting layout
			// when Init runs.
			mInitPositions[i] = Banners[i].transform.position;

			if ( Banners[i] == InitActiveBanner )
			{
				mInitActiveNumber = i;
			}
		}
	}

	/// <summary>
	/// 目標の戦場を設定する
	/// </summary>
	/// <param name="number">目標の番号</param>
	public void SetTarget( int number )
	{
		// A higher target scrolls Down, which raises the index, and a lower one scrolls Up. An
		// equal number changes nothing except copying any existing target into the backup.
		if ( number < mNumber )
		{
			mTargetNumber = number;
			MoveBanner( AutoV );
		}
		else if ( number > mNumber )
		{
			mTargetNumber = number;
			MoveBanner( -AutoV );
		}

		mBackupTargetNumber = mTargetNumber;
	}

	/// <summary>
	/// Remembers the last requested target for MoveTargetNow, even after a drag clears
	/// mTargetNumber; -1 means none.
	/// </summary>
	private int mBackupTargetNumber = -1;

	/// <summary>
	/// Skips the animation: it stops motion, places everything directly on the remembered target,
	/// and then forgets that target.
	/// </summary>
	public void MoveTargetNow()
	{
		if ( mBackupTargetNumber < 0 )
		{
			return;
		}

		SetStop();
		InitTarget( mBackupTargetNumber );

		mBackupTargetNumber = -1;
	}

	/// <summary>
	/// 目標の戦場に初期化する
	/// </summary>
	public void InitTarget( int number )
	{
		// A negative number selects the last area.
		if ( number < 0 )
		{
			number = mInfos.Length - 1;
		}

		mNumber = number;
		// 描くかどうか
		var isDraw = mIsDraw;
		// Drawing is forced on so SetNumber refreshes banner contents, then restored to the
		// caller's setting.
		SetIsDraw( true );
		// モードがイベントだったら
		if ( Category == Quest.MenuCategory.Event )
		{
			// マップキャラクターを初期化する
			mapCharacter.OnInitNumber( mNumber );
			// With the same index, SetMoveCharacter finds no difference and leaves the freshly
			// snapped character Idle.
			mapCharacter.OnNumber( mNumber );
		}
		// 背景を初期化する
		background.OnNumber( mNumber );

		SetIsDraw( isDraw );
	}

	/// <summary>
	/// 回転しているタッチ座標を初期化する
	/// </summary>
	public void ClearTouch()
	{
		// Dropping all tracked presses ends any ongoing drag; the dial tilt is also reset.
		mOldTouchY.Clear();
		RotateObject.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );
		mDialY = 0f;
	}
	
	public bool isScroll { set { mIsScroll = value; } }

	/// <summary>
	/// When false, this blocks only new presses; drags already tracked continue.
	/// </summary>
	private bool mIsScroll = true;
	public Quest.MenuCategory Category;

	/// <summary>
	/// いろいろ初期化する
	/// </summary>
	void Awake()
	{
		// Sized to Banners here and filled by Init.
		mInitPositions = new Vector3[Banners.Length];
	}

	/// <summary>
	/// 現在の状態に合わせて、戦場バナーをスクロールする
	/// </summary>
	void Update()
	{
		// True when a press starts or a tracked drag reports this frame. It keeps MoveV from
		// stopping the scroll and drives the dial.
		var isPress = false;

		// 描画されていたら
		if ( mIsDraw )
		{
			// アンドロイドの場合
			if ( Input.touches.Length > 0 )
			{
				foreach ( var touch in Input.touches )
				{
					Vector2 pos = touch.position;
					// Normalised from 0 at the bottom to 1 at the top, for comparison with the
					// band rates.
					var nowY = pos.y / Screen.height;

					switch ( touch.phase )
					{
						case TouchPhase.Began:
							if ( mIsScroll && ScrollBottomRate <= nowY && nowY <= ScrollTopRate )
							{
								mOldTouchY[touch.fingerId] = touch.position.y;
								isPress = true;
								// 強制スクロール禁止
								mTargetNumber = -1;
	
								mStartTouchPosition = touch.position;
								mStartTouchTime = Time.time;
							}
							break;
						// Stationary passes a zero delta, which zeroes the speed, so a held finger
						// brakes the wheel while still counting as pressed.
						case TouchPhase.Stationary:
						case TouchPhase.Moved:
							if ( mOldTouchY.ContainsKey( touch.fingerId ) )
							{
								// The pixel delta is scaled by 0.15 and by 326/Screen.dpi; on a
								// 326-dpi screen a 20-pixel move gives speed 3.
								SetMoveBanner( CalculateDpi( TouchWheelV ), touch.position.y, mOldTouchY[touch.fingerId], ref isPress );
								mOldTouchY[touch.fingerId] = touch.position.y;
							}
							break;
						case TouchPhase.Ended:
							if ( mOldTouchY.ContainsKey( touch.fingerId ) )
							{
								SetMoveBanner( CalculateDpi( TouchWheelV ), touch.position.y, mOldTouchY[touch.fingerId], ref isPress );
								mOldTouchY.Remove( touch.fingerId );

								var now = touch.position;
								var offset = now - mStartTouchPosition;
								// The total drag is scaled to the reference DPI before the flick
								// test; the mouse path skips this scaling.
								offset *= ( BaseDpi / Screen.dpi );

								// フリック判定用
								if ( ( Time.time - mStartTouchTime <= FlickTime ) && offset.sqrMagnitude >= FlickRange )
								{
									SoundManager.Play( SoundID.SE_0005, false, 2 );
								}
							}
							break;
						case TouchPhase.Canceled:
							if ( mOldTouchY.ContainsKey( touch.fingerId ) )
							{
								mOldTouchY.Remove( touch.fingerId );
							}
							break;
					}
				}
			}
			// PCの場合
			else
			{
				// The mouse path runs only on frames with no touches.
				var nowY = Input.mousePosition.y / Screen.height;

				// プレス開始。（マウスを今押して、スクロールバーかどうか）
				if ( Input.GetMouseButtonDown( 0 ) && mIsScroll && ScrollBottomRate <= nowY && nowY <= ScrollTopRate )
				{
					mOldTouchY[0] = Input.mousePosition.y;
					// 未使用に戻して　状態を変更しない
					isPress = true;
					// 強制スクロール禁止
					mTargetNumber = -1;
					mStartTouchPosition = Input.mousePosition;
					mStartTouchTime = Time.time;
				}
				// プレス途中
				if ( Input.GetMouseButton( 0 ) && mOldTouchY.ContainsKey( 0 ) )
				{
					// 戦場バナーがはける
					SetMoveBanner( MouseWheelV, Input.mousePosition.y, mOldTouchY[0], ref isPress );
					mOldTouchY[0] = Input.mousePosition.y;
				}
				// プレス終了
				if ( Input.GetMouseButtonUp( 0 ) && mOldTouchY.ContainsKey( 0 ) )
				{
					// 戦場バナーがはける
					SetMoveBanner( MouseWheelV, Input.mousePosition.y, mOldTouchY[0], ref isPress );
					mOldTouchY.Remove( 0 );

					Vector2 now = Input.mousePosition;
					var offset = now - mStartTouchPosition;

					// フリック判定用
					if ( ( Time.time - mStartTouchTime <= FlickTime ) && offset.sqrMagnitude >= FlickRange )
					{
						SoundManager.Play( SoundID.SE_0005, false, 2 );
					}
				}
			}

			// 画面がおされているか
			if ( isPress )
			{
				// While pressed, the dial moves by the current speed each frame, up for Down and
				// down for Up, within ±40.
				if ( mState == State.Down )
				{
					mDialY += mV;
					if ( mDialY > MaxTouchDial )
					{
						mDialY = MaxTouchDial;
					}
				}
				else if ( mState == State.Up )
				{
					mDialY -= mV;
					if ( mDialY < -MaxTouchDial )
					{
						mDialY = -MaxTouchDial;
					}
				}

				// いい感じの角度で回転
				RotateObject.transform.rotation = Quaternion.Euler( 0f, 0f, mDialY * RatateObjectOffset );
			}
			// 押していなかったら　減らす
			else
			{
				// After release the dial returns to 0 at 200 per second; from 40 that takes 0.2 s.
				if ( mDialY > 0f )
				{
					mDialY -= DialReturnV * Time.deltaTime;
					if ( mDialY <= 0f )
					{
						mDialY = 0f;
					}
				}
				else
				{
					mDialY += DialReturnV * Time.deltaTime;
					if ( mDialY >= 0f )
					{
						mDialY = 0f;
					}
				}

				// いい感じの角度で回転
				RotateObject.transform.rotation = Quaternion.Euler( 0f, 0f, mDialY * RatateObjectOffset );
			}
		}

		// 状態に合わせて移動
		switch ( mState )
		{
			// Motion continues after release, so the wheel coasts until MoveV stops it.
			case State.Up:
				MoveUp( isPress );
				break;
			case State.Down:
				MoveDown( isPress );
				break;
		}
	}

	/// <summary>
	/// 戦場バナーを動かす
	/// </summary>
	private void SetMoveBanner( float wheelV, float nowY, float oldY, ref bool isPress )
	{
		// いま指が置いてある位置から　指が前回置いた位置を引く　＝Ｙの動作量
		var v = nowY - oldY;
		// その動作量をホイールＶに反映
		MoveBanner( v * wheelV );
		// 使用中に切り替え
		isPress = true;
		// 強制スクロール禁止
		mTargetNumber = -1;
	}

	/// <summary>
	/// 画面の解像度に合わせてスクロールバーの移動量を調節する
	/// </summary>
	private float CalculateDpi( float val )
	{
		return val * BaseDpi / Screen.dpi;
	}


	//////////////////// 上下移動　イベント関数　/////////////////////

	/// <summary>
	/// 上移動 セット
	/// </summary>
	private void SetUp()
	{
		// Reversing mid-step mirrors the rate, because progress is measured from the other end.
		// The offset keeps every banner where it was: Down at 0.3 with offset 0 becomes Up at 0.7
		// with offset 1. MoveV's offset check then keeps the index from changing again in that
		// step.
		if ( mState == State.Down )
		{
			mRate = 1f - mRate;
			if ( mRate >= 0.5f )
			{
				mOffset = 1;
			}
			else
			{
				mOffset = 0;
			}
		}

		mState = State.Up;
	}

	/// <summary>
	/// 下移動 セット
	/// </summary>
	private void SetDown()
	{
		// Mirror of SetUp, using offset -1.
		if ( mState == State.Up )
		{
			mRate = 1f - mRate;
			if ( mRate >= 0.5f )
			{
				mOffset = -1;
			}
			else
			{
				mOffset = 0;
			}
		}

		mState = State.Down;
	}

	/// <summary>
	/// 上移動
	/// </summary>
	private void MoveUp( bool isPress )
	{
		// 移動量を計算
		MoveV( isPress );

		// 一番したの番号を取っていたら
		int init = mInitActiveNumber - mNumber - mOffset;

		// 戦場バナーを動かす
		int max = Banners.Length - 1;

		// End banners are hidden first; the loop re-shows any that fall inside the visible range.
		Banners[0].gameObject.SetActive( false );
		Banners[max].gameObject.SetActive( false );

		for ( int i = 0; i < max; i++ )
		{
			// Slot i slides toward slot i+1's start position by the rate, and with offset 1 the
			// next banner fills it.
			var next = Vector3.Lerp( mInitPositions[i], mInitPositions[i + 1], mRate );
			var banner = Banners[i + mOffset];

			// z is kept from the banner, so the lerp moves only x and y.
			next.z = banner.transform.position.z;
			banner.transform.position = next;

			// Same visible range as SetIsDraw, shifted by the offset.
			if ( ( init <= i ) && ( i < mInfos.Length + init ) && mIsDraw )
			{
				banner.gameObject.SetActive( true );
			}
			else
			{
				banner.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// 下移動
	/// </summary>
	private void MoveDown( bool isPress )
	{
		MoveV( isPress );

		// 一番したの番号を取っていたら
		var init = mInitActiveNumber - mNumber - mOffset;

		Banners[0].gameObject.SetActive( false );
		Banners[Banners.Length - 1].gameObject.SetActive( false );

		// 戦場バナーを動かす
		for ( int i = 1; i < Banners.Length; i++ )
		{
			// Mirror of MoveUp: slot i slides toward slot i-1, and slot 0 is never placed.
			var next = Vector3.Lerp( mInitPositions[i], mInitPositions[i - 1], mRate );
			var banner = Banners[i + mOffset];

			next.z = banner.transform.position.z;
			banner.transform.position = next;

			if ( ( init <= i ) && ( i < mInfos.Length + init ) && mIsDraw )
			{
				banner.gameObject.SetActive( true );
			}
			else
			{
				banner.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// 移動量を計算
	/// </summary>
	private void MoveV( bool isPress )
	{
		// 移動量
		var move = mV * Time.deltaTime;
		// 現在の進み具合を足す
		mRate += move;

		// 移動後の番号
		var goal = mNumber + mOffset;
		// 上にスワイプしているか　かつ　上限値を超えてるかどうか　または　下にスワイプしているか　かつ　下限値を超えてるか
		if ( ( mState == State.Up && goal <= 0 ) || ( mState == State.Down && goal >= mInfos.Length - 1 ) )
		{
			// 進み具合がかなりではみ出てたら
			if ( mRate >= LimitWheelRate )
			{
				// リミットに戻す
				mRate = LimitWheelRate;
				// プレスしてない状態だったら
				if ( !isPress )
				{
					// 停止する
					SetStop();
				}
			}
			else
			{
				// プレスしていない　かつ　速度がＳｔｏｐＶを超えてなかったら
				if ( !isPress && mV <= WheelStopV )
				{
					// At an end the rate never passes 0.25, so banners only lean toward the
					// missing neighbour. SetStop then snaps the rate back to 0.
					SetStop();
				}
			}
		}
		else
		{
			// オフセットが０で　５割こえたら
			if ( mOffset == 0 && mRate >= 0.5f )
			{
				// The index changes once per step; SetMinusNumber and SetPlusNumber set a non-zero
				// offset, which blocks a repeat until the rate wraps.
				switch ( mState )
				{
					case State.Up: // 上スワイプなら
						// 番号をマイナス
						SetMinusNumber();
						break;
					case State.Down: // 下スワイプなら
						// 番号をプラス
						SetPlusNumber();
						break;
				}

				// 強制スクロールじゃないなら
				if ( mTargetNumber < 0 )
				{
					// 速度を下げる
					mV -= WheelFriction;
					// Starting from speed 12, a free scroll drops to 7 and then 2 over two index
					// changes, and the check below stops it.
					if ( mV <= 0f )
					{
						mV = 0f;
					}
				}
			}

			// 進み具合がだいたい（１）きってたら
			if ( mRate >= 1f )
			{
				// 初期化
				mOffset = 0;
				// Keeps the fractional overshoot; e.g. 1.08 becomes 0.08 of the next step.
				mRate = Mathf.Repeat( mRate, 1f );

				// 強制スクロールしてて　かつ　同じ番号だったら
				if ( mTargetNumber >= 0 && mNumber == mTargetNumber )
				{
					// スライド終了
					SetStop();
				}
			}

			// プレスしていない　かつ　強制スクロールしてない　かつ　速度がＳｔｏｐＶを超えてなかったら
			if ( !isPress && mTargetNumber < 0 && mV <= WheelStopV )
			{
				SetStop();
			}
		}
	}


	///////////////// 番号操作　イベント関数    ///////////////////

	/// <summary>
	/// 停止状態にする
	/// </summary>
	private void SetStop()
	{
		// Clearing the target also cancels any automatic scroll; the index is kept.
		mTargetNumber = -1;
		mOffset = 0;
		mRate = 0f;
		mV = 0f;
		mState = State.None;
	}

	/// <summary>
	/// プラス
	/// </summary>
	private void SetPlusNumber()
	{
		// Offset -1 makes MoveDown take the previous banner for each slot, so positions stay
		// continuous while contents are refilled for the new index.
		mOffset = -1;
		mNumber++;
		SetNumber();
		SetNumberReceive();
	}

	/// <summary>
	/// マイナス
	/// </summary>
	private void SetMinusNumber()
	{
		// Mirror of SetPlusNumber for Up.
		mOffset = 1;
		mNumber--;
		SetNumber();
		SetNumberReceive();
	}

	/// <summary>
	/// 現在の戦場に番号を当てはめる
	/// </summary>
	private void SetNumber()
	{
		if ( !mIsDraw )
		{
			return;
		}

		// current always equals i, so banner i shows area i - active slot + index. With active
		// slot 3 and index 1, banner 2 shows area 0. Slots outside the range keep their old
		// contents.
		int current = 0;
		for ( int i = 0; i < Banners.Length; i++ )
		{
			var number = i - mInitActiveNumber + mNumber;
			if ( 0 <= number && number < mInfos.Length )
			{
				Banners[current].SetInfo( mInfos[number] );
				current++;
			}
			else
			{
				current++;
			}
		}
	}

	/// <summary>
	/// 数字が変わった後の処理
	/// </summary>
	private void SetNumberReceive()
	{
		// モードがイベントだったら
		if ( Category == Quest.MenuCategory.Event )
		{
			// マップ側の情報を変更
			mapCharacter.OnNumber( mNumber );
		}
		// 背景を更新
		background.OnNumber( mNumber );
	}
}
