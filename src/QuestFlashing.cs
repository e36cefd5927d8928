/*
 * Blinks a set of GameObjects by flipping all of them together each time BlinkRate seconds of
 * Time.time pass. Each on or off phase lasts about BlinkRate, so a full cycle lasts twice that.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestFlashing : MonoBehaviour
{
	[SerializeField] private float BlinkRate = 0.5f;    // 点滅レート　（判定は反転するので２倍早く表示される）

	private List<GameObject> mTargets = new List<GameObject>(); // ターゲットたち

	private float mOldTime; // 前回の表示のタイムを保存しておく
	private bool mIsActive; // ターゲットたちのアクティブを保存しておく

	/// <summary>
	/// ターゲットを追加する
	/// </summary>
	public void Add( GameObject target )
	{
		if ( !mTargets.Contains( target ) )
		{
			// A new target joins in the current phase so it blinks in step with the others.
			target.SetActive( mIsActive );
			mTargets.Add( target );
		}
	}

	/// <summary>
	/// ターゲットを削除する
	/// </summary>
	public void Remove( GameObject target )
	{
		if ( mTargets.Contains( target ) )
		{
			// A removed target is left visible rather than in whatever phase it had.
			target.SetActive( true );
			mTargets.Remove( target );
		}
	}

	/// <summary>
	/// 最初に時間を取得する
	/// </summary>
	void Start()
	{
		mOldTime = Time.time;
	}

	/// <summary>
	/// ためた時間で点滅
	/// </summary>
	void Update()
	{
		if ( Time.time - mOldTime >= BlinkRate )
		{
			mIsActive = !mIsActive;
			foreach ( var target in mTargets )
			{
				target.SetActive( mIsActive );
			}
			// The timer restarts from the current time, so a phase lasts BlinkRate plus the
			// overshoot of the frame that crossed it.
			mOldTime = Time.time;
		}
	}
}
