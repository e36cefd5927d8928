/*
 * Runs a horizontal, swipeable row of league buttons in which the button covering the centre gets
 * the larger centre styling. Init builds the row from the centre button plus prefab copies placed
 * alternately right and left, sorts them by x, and offsets this transform so the requested column
 * sits at x = 0. Each frame, Update turns touch or mouse drags inside the centre button's vertical
 * band into direct shifts. It starts a timed tween on release or after SetMovePosition, and calls
 * SetTargetSprite to restyle whichever column now covers the centre. When a tween ends on a new
 * column, the change callback fires, unless SetActiveLeague started the move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

public class RankingLeagueScrollView : MonoBehaviour
{
    /** 移動にかかる時間 */
	[SerializeField]
	private float MoveTime = 0.1f;

	/** 最大速度 */
	[SerializeField]
	private float MaxV = 100;

	/** 中央オブジェクトのサイズ */
	[SerializeField]
	private int CenterSpace = 217;

	/** 通常オブジェクトのサイズ */
	[SerializeField]
	private int NormalSpace = 171;
    
	/** 中央のオブジェクトののノーマル画像名 */
	[SerializeField]
	private string CenterNormalSpriteName;

	/** 中央のオブジェクののプレス画像名 */
	[SerializeField]
	private string CenterPressedSpriteName;

	/** 中央のオブジェクトのラベルの横の長さ */
	[SerializeField]
	private int CenterLabelWidth;

	/** 中央のオブジェクトのラベルの縦の長さ */
	[SerializeField]
	private int CenterLabelHeight;

	/** 横のオブジェクトののノーマル画像名 */
	[SerializeField]
	private string SideNormalSpriteName;

	/** 横のオブジェクののプレス画像名 */
	[SerializeField]
	private string SidePressedSpriteName;

	/** 横のオブジェクトのラベルの横の長さ */
	[SerializeField]
	private int SideLabelWidth;

	/** 横のオブジェクトのラベルの縦の長さ */
	[SerializeField]
	private int SideLabelHeight;

	/** UIRootの参照 */
	[SerializeField]
	private UIRoot Root;

	/** ボタンのプレハブ */
	[SerializeField]
	private GameObject ButtonPrefab;

	/** 中央に表示するオブジェクト */
	[SerializeField]
	private BoxCollider CenterButton;

	/** 移動先 */
	private BoxCollider mTarget;

    /** 中心のナンバー変更時に呼ばれるコールバック */
	private Action<int> mChangeNumber;

	/** オーバーレイコントローラー */
	private OverlayController mOverlayController;

	/** カメラ */
	[SerializeField]
	private Camera TargetCamera;

 

	/** ターゲットナンバー */
	private int mTargetNumber;

	/** ターゲットの座標 */
	private float mTargetX;

	/** 移動フラグ */
	private bool mIsMove;

	/** ストップフラグ */
	private bool mIsStop;

	/** 移動が終わったかフラグ */
	private bool mIsEnd;

	/** アクティブを更新する時だけ元画面に戻さないためのフラグ */
	private bool mIsNowActive;

	/** 移動前のポジション */
	private float mStartX;

	/** 移動前のタイム */
	private float mStartTime;

	/** 最小座標のX座標 */
	private float mMinX;

	/** 最大座標のX座標 */
	private float mMaxX;

	/** 速度 */
	private float mV;
    
	/** 上の制限 */
	private float mLimitTop;

	/** 下の制限 */
	private float mLimitBottom;

	/** 配置するオブジェクトの配列 */
	private BoxCollider[] mColumns;

	/// <summary>
	/// After Init this array is sorted left to right by world x.
	/// </summary>
	public BoxCollider[] boxColliders { get{ return this.mColumns; } }
	public int activeIndex { get { return this.mTargetNumber; } }

	/// <summary>
	/// 一つ前に表示されていたリーグID保存用
	/// </summary>
	private int mOldStopNumber = -1;

	/// <summary>
	/// フリックを始めた座標
	/// </summary>
	private Dictionary<int, float> mOldTouchX = new Dictionary<int, float>();

	/// <summary>
	/// 指定のオブジェクトを中央に配置する
	/// </summary>
	/// <param name="nowTransform"></param>
	public void SetMovePosition(Transform nowTransform)
	{
		// A request during a tween is ignored, so the running Lerp from mStartX to mTargetX is
		// never restarted midway.
		if (this.mIsMove)
		{
			return;
		}

		var next = nowTransform.GetComponent<BoxCollider>();

		// Relies on mTarget having been set by Init; choosing the column already centred starts no
		// tween.
		if (this.mTarget != next)
		{
			this.mStartX = this.transform.localPosition.x;

			// The strip moves opposite to the button's offset, so a button whose parent sits at
			// +388 brings the strip to -388.
			this.mTargetX = -nowTransform.parent.localPosition.x;

			var sign = Mathf.Sign(this.mTargetX - this.mStartX);

			// The centred button and the chosen one differ in width, so the target is corrected by
			// half the difference in the direction of travel; with widths 217 (current) and 171
			// (next) moving right, the correction is (171 - 217) / 2 = -23.
			var diffX = sign * (next.size.x - this.mTarget.size.x) / 2;

			this.mTargetX += diffX;

			this.mStartTime = Time.time;

			this.mIsMove = true;
		}
	}

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init(int number, int max, Action<int> changeNumber)
	{
		this.mChangeNumber = changeNumber;
        this.mColumns = new BoxCollider[max];

		// Slot 0 is the existing centre button; only slots 1 to max-1 are instantiated, so max
		// must be at least 1.
		this.mColumns[0] = this.CenterButton;

		for (var i = 1; i < max; i++)
		{
			this.mColumns[i] = NGUITools.AddChild(this.gameObject, this.ButtonPrefab).GetComponentInChildren<BoxCollider>();

			var pos = this.mColumns[i].transform.localPosition;

			// Every new button shares the centre button's height in the row.
			pos.y = this.CenterButton.transform.parent.localPosition.y;

			// Odd slots go right and even slots go left; with the default spacing, i=1 is at 217,
			// i=2 at -217, i=3 at 388 and i=4 at -388.
			if (i % 2 == 1)
			{
				pos.x = (this.NormalSpace * (i / 2)) + CenterSpace;
			}
			else
			{
				pos.x = (-this.NormalSpace * ((i - 1) / 2)) - CenterSpace;
			}

			this.mColumns[i].transform.parent.localPosition = pos;
		}

		// The strip has not been shifted yet, so this normally picks the column that covers x = 0,
		// which is the centre button.
		this.mTarget = this.SetSprite();

		this.mLimitTop = this.mTarget.transform.parent.localPosition.y + this.mTarget.size.y / 2;
		// Converts the button's top edge into a fraction of screen height: the UI-space y is
		// offset by half of manualHeight and divided by manualHeight, so y = 0 becomes 0.5. Update
		// compares touch y / Screen.height against this band.
		this.mLimitTop = (this.mLimitTop + this.Root.manualHeight / 2) / this.Root.manualHeight;

		this.mLimitBottom = this.mTarget.transform.parent.localPosition.y - this.mTarget.size.y / 2;
		this.mLimitBottom = (this.mLimitBottom + this.Root.manualHeight / 2) / this.Root.manualHeight;

		// Sorting by world x makes array order match left-to-right order, which SetTargetSprite's
		// one-step walk and SetTouchUp's position formula depend on.
		this.mColumns = this.mColumns.OrderBy(c => c.transform.position.x).ToArray();

		foreach (var column in this.mColumns)
		{
			{
				var KAI = column.transform.parent.localPosition.x - ((this.mTarget.size.x - column.size.x) / 2);

				if (KAI > this.mMaxX)
				{
					this.mMaxX = KAI;
				}
			}

			{
				var KAI = column.transform.parent.localPosition.x - ((column.size.x - this.mTarget.size.x) / 2);

				if (KAI < this.mMinX)
				{
					this.mMinX = KAI;
				}
			}
		}

		var tempPositionX = 0f;
		var sign = 0f;
		var diffX = 0f;
		{
			// number indexes the sorted array, so 0 is the leftmost column.
			tempPositionX = -this.mColumns[number].transform.parent.localPosition.x;

			sign = Mathf.Sign(tempPositionX);

			// Same half-width correction as in SetMovePosition, with the sign taken from the
			// target position itself.
			diffX = sign * (this.mColumns[number].size.x - this.mTarget.size.x) / 2;

			tempPositionX += diffX;

			var localP = this.transform.localPosition;

			localP.x = tempPositionX;

			this.transform.localPosition = localP;

			this.SetTargetSprite();

			this.mTargetNumber = number;

            // Matching the old stop number keeps Update from firing the change callback for this
            // initial placement.
            this.mOldStopNumber = this.mTargetNumber;
		}
	}
	/// <summary>
	/// メソッド
	/// </summary>
	public void SetActiveLeague(int index)
	{
		// Selecting the column that is already centred does nothing, so the flag below is not left
		// set.
		if (index == this.mTargetNumber)
		{
			return;
		}

        // Update clears this flag in place of calling the change callback, so a move started here
        // is not reported back.
        this.mIsNowActive = true;
        SetMovePosition(this.mColumns[index].transform);
    }


	/// <summary>
	/// Updates this instance.
	/// </summary>
	private void Update()
	{
		// Nothing runs until Init has built the columns.
		if (this.mColumns == null)
		{
			return;
		}

        // While the overlay has children, any drag is ended once, with a snap and cleared
        // tracking; mIsEnd stops this from repeating every frame and is reset once the overlay is
        // empty.
        if (mOverlayController.Children.Count() > 0)
		{
			if (this.mIsEnd == false)
			{
				this.SetTouchUp();

				this.mOldTouchX.Clear();

				this.mIsEnd = true;
			}
		}
		else
		{
			this.mIsEnd = false;

			// Only the first touch is read; the mouse is used only when there are no touches.
			if (Input.touches.Length > 0)
			{
				var first = Input.touches[0];

				var limit = first.position.y / Screen.height;

				switch (first.phase)
				{
					case TouchPhase.Began:
						// A touch that starts outside the centre button's band is not tracked, so
						// its later phases are ignored.
						if (this.mLimitBottom <= limit && limit <= this.mLimitTop)
						{
							this.mOldTouchX[first.fingerId] = first.position.x;
						}
						break;

					case TouchPhase.Moved:
					case TouchPhase.Stationary:
						if (this.mOldTouchX.ContainsKey(first.fingerId))
						{
							// Screen pixels are scaled to UI units; a 10 px move on a 1080 px wide
							// screen with manualWidth 1280 gives about 11.85.
							this.mV = (first.position.x - this.mOldTouchX[first.fingerId]) * Root.manualWidth / Screen.width;
							this.SetTouch();

							// Storing the new x makes mV a per-frame delta and not a total since
							// the press.
							this.mOldTouchX[first.fingerId] = first.position.x;
						}
						break;

					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						if (this.mOldTouchX.ContainsKey(first.fingerId))
						{
							this.SetTouchUp();

							this.mOldTouchX.Remove(first.fingerId);
						}
						break;
				}
			}
			else
			{
				if (Input.GetMouseButtonDown(0))
				{

					var limit = Input.mousePosition.y / Screen.height;

					if (this.mLimitBottom <= limit && limit <= this.mLimitTop)
					{
						// The mouse is tracked under key 0 in the same dictionary used for finger
						// ids.
						this.mOldTouchX[0] = Input.mousePosition.x;
					}
				}

				if (Input.GetMouseButton(0))
				{
					if (this.mOldTouchX.ContainsKey(0))
					{
						this.mV = (Input.mousePosition.x - this.mOldTouchX[0]) * Root.manualWidth / Screen.width;
						this.SetTouch();

						this.mOldTouchX[0] = Input.mousePosition.x;
					}
				}

				if (Input.GetMouseButtonUp(0) && this.mOldTouchX.ContainsKey(0))
				{
					this.SetTouchUp();

					this.mOldTouchX.Remove(0);
				}
			}
		}

		var isSE = false;

		if (this.mIsMove)
		{
			// per is the elapsed fraction of MoveTime; with MoveTime 0.1, after 0.05 s per is 0.5
			// and the strip is halfway.
			var per = (Time.time - this.mStartTime) / MoveTime;

			if (per >= 1)
			{
				per = 1;

				this.mIsMove = false;

				// Marks that a tween finished this frame, which is the only point where a change
				// is reported.
				isSE = true;
			}

			var pos = this.transform.localPosition;

			pos.x = Mathf.Lerp(this.mStartX, this.mTargetX, per);

			this.transform.localPosition = pos;
		}

		// Runs every frame, so the styling follows the strip during drags as well as tweens.
		this.SetTargetSprite();

        // The change is reported only when a finished tween rests on a column other than the last
        // one it rested on.
        if (isSE && this.mOldStopNumber != this.mTargetNumber)
		{
			if (this.mIsNowActive)
			{
				this.mIsNowActive = false;
			}
			else
			{
				this.mChangeNumber(this.mTargetNumber);
			}

            this.mOldStopNumber = this.mTargetNumber;
		}
	}

	/// <summary>
	/// オーバーレイコントローラーを取得する
	/// </summary>
	private void Awake()
	{
		// Needs CommonUI.Instance and an OverlayController on its overlay before Update runs.
		this.mOverlayController = CommonUI.Instance.Overlay.GetComponent<OverlayController>();
	}

	/// <summary>
	/// 現在のターゲットの配列位置を取得する
	/// </summary>
	/// <param name="target"></param>
	private int GetColliderNumber(BoxCollider target)
	{
		for (var i = 0; i < this.mColumns.Length; i++)
		{
			if (this.mColumns[i] == target)
			{
				return i;
			}
		} 

		// -1 when the collider is not in the array.
		return -1;
	}

	/// <summary>
	/// 章該当するターゲットを取得する
	/// </summary>
	private BoxCollider SetSprite()
	{
		foreach (var colmun in this.mColumns)
		{
			// The column's span in the strip's parent space is strip x + button x + collider
			// centre ± half width; with the strip at -388, a button at 388 and width 217, the span
			// is -108.5 to 108.5, which covers 0.
			var left = this.transform.localPosition.x + colmun.transform.parent.localPosition.x + colmun.center.x - colmun.size.x / 2;
			var right = this.transform.localPosition.x + colmun.transform.parent.localPosition.x + colmun.center.x + colmun.size.x / 2;

			if (left <= 0 && 0 <= right)
			{
				return colmun;
			}
		}

		// null when no column covers 0, for example in a gap between buttons; SetTargetSprite then
		// keeps the previous target.
		return null;
	}

	/// <summary>
	/// 指を話したときの処理
	/// </summary>
	private void SetTouchUp()
	{
		// A release during a tween does not start a new one.
		if (this.mIsMove)
		{
			return;
		}

		var diff = Mathf.FloorToInt(this.mV * this.mColumns.Length / this.MaxV) + this.mTargetNumber;

		if (diff >= this.mColumns.Length - 1)
		{
			diff = this.mColumns.Length - 1;
		}
		else if (diff < 0)
		{
			diff = 0;
		}

		this.mStartX = this.transform.localPosition.x;

		// Target strip x = NormalSpace * (n minus 1 for odd n, minus 2 for even n) / 2 -
		// NormalSpace * mTargetNumber; with n = 5 and NormalSpace 171, index 0 gives 342 and index
		// 2 gives 0.
		this.mTargetX = ((this.NormalSpace * (this.mColumns.Length - ((this.mColumns.Length + 1) % 2 + 1))) / 2f) - (this.NormalSpace * this.mTargetNumber);

		// The sound plays and the tween starts only when the strip is not already at the target.
		if (this.mTargetX != this.mStartX)
		{
			SoundManager.Play(SoundID.SE_0005, false, 2);

			this.mIsMove = true;

			this.mStartTime = Time.time;
		}
	}

	/// <summary>
	/// 移動させる
	/// </summary>
	private void SetTouch()
	{
		var localP = this.transform.localPosition;

		localP.x = localP.x + this.mV;

		this.transform.localPosition = localP;
	}

	/// <summary>
	/// 現在のターゲットの配列位置を取得する
	/// </summary>
	/// <param name="target"></param>
	private void SetTargetNumber(BoxCollider target)
	{
		// mTargetNumber is left unchanged when the collider is not found.
		for (var count = 0; count < this.mColumns.Length; count++)
		{
			if (target == this.mColumns[count])
			{
				this.mTargetNumber = count;

				return;
			}
		}
	} 

	/// <summary>
	/// 変更したターゲットに適切な絵の設定を行う
	/// </summary>
	private void SetTargetSprite()
	{
		var target = this.SetSprite();

		// Restyling happens only when a different column now covers the centre.
		if (target != null && target != this.mTarget)
		{
			var old = this.GetColliderNumber(this.mTarget);
			var count = this.GetColliderNumber(target);

			this.SetTargetNumber(target);

			// Walks one neighbour at a time, so every column passed through gets the side look
			// again and the position shifts add up; going from 1 to 3 calls SetTarget(1, 2) and
			// then SetTarget(2, 3).
			if (old < count)
			{
				for (var i = old; i < count; i++)
				{
					this.SetTarget(this.mColumns[i], this.mColumns[i + 1]);
				}
			}
			else
			{
				for (var i = old; i > count; i--)
				{
					this.SetTarget(this.mColumns[i], this.mColumns[i - 1]);
				}
			}

			this.mTarget = target;
		}
	}

	/// <summary>
	/// スプライトを変更して表示サイズをあわせに行く
	/// </summary>
	private void SetTarget(BoxCollider nowCollider, BoxCollider nextCollider)
	{
		// 現在のオブジェクトの設定を行う
		{
			var button = nowCollider.GetComponent<UIButton>();

			button.normalSprite = this.SideNormalSpriteName;
			button.pressedSprite = this.SidePressedSpriteName;

			var sprite = button.GetComponent<UISprite>();

			sprite.spriteName = button.normalSprite;
			// MakePixelPerfect resizes the sprite to the size of the sprite just assigned.
			sprite.MakePixelPerfect();

			var label = nowCollider.transform.parent.GetComponentInChildren<UILabel>();

			label.width = this.SideLabelWidth;
			label.height = this.SideLabelHeight;
		}

		// 中央のオブジェクトの設定をおこなう
		{
			var button = nextCollider.GetComponent<UIButton>();

			button.normalSprite = this.CenterNormalSpriteName;
			button.pressedSprite = this.CenterPressedSpriteName;

			var sprite = button.GetComponent<UISprite>();

			sprite.spriteName = button.normalSprite;
			sprite.MakePixelPerfect();

			var label = nextCollider.transform.parent.GetComponentInChildren<UILabel>();

			label.width = this.CenterLabelWidth;
			label.height = this.CenterLabelHeight;

			// +1 when the next button lies to the right of the current one, -1 when it lies to the
			// left.
			var sign = Mathf.Sign(nextCollider.transform.position.x - nowCollider.transform.position.x);

			var localP = nowCollider.transform.parent.localPosition;

			var diffX = (nextCollider.size.x - nowCollider.size.x) / 2;

			// Both buttons move by the same amount, opposite to the direction of travel; if the
			// next collider is 46 wider and lies to the right, both shift 23 to the left.
			localP.x = localP.x + (-sign * diffX);

			nowCollider.transform.parent.localPosition = localP;

			localP = nextCollider.transform.parent.localPosition;

			localP.x = localP.x - (sign * diffX);

			nextCollider.transform.parent.localPosition = localP;
		}
	}
}
