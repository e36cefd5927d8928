/*
 * Pulses the alpha of the registered UISprites together, from 0 up to 1 and back, once per Cycle
 * seconds counted from Start. Adding a sprite activates its GameObject and removing it deactivates
 * it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class QuestLightDark : MonoBehaviour
{
	[SerializeField] private float Cycle = 0.75f;   // エフェクトの表示サイクル

	private List<UISprite> mTargets = new List<UISprite>(); // エフェクトのアルファ値を変更するターゲットたち

	private float mOldTime; // エフェクトに使用する時間

	/// <summary>
	/// ターゲットを追加する
	/// </summary>
	public void Add( UISprite target )
	{
		if ( !mTargets.Contains( target ) )
		{
			target.gameObject.SetActive( true );
			mTargets.Add( target );
		}
	}

	/// <summary>
	/// ターゲットを削除する
	/// </summary>
	public void Remove( UISprite target )
	{
		if ( mTargets.Contains( target ) )
		{
			// Removal hides the sprite instead of restoring its alpha.
			target.gameObject.SetActive( false );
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
	/// エフェクトに使用する時間を更新して、ターゲットたちのアルファ値を更新する
	/// </summary>
	void Update()
	{
		// サイクル時間からエフェクト時間をだす
		float time = Mathf.Repeat( Time.time - mOldTime, Cycle ) / Cycle;

		// float値に変換
		time = 0.5f * ( 1f - Mathf.Cos( time * 2f * Mathf.PI ) );

		// 更新
		foreach ( var target in mTargets )
		{
			// The cosine curve runs from 0 through 1 at mid-cycle and back to 0; with Cycle 0.75,
			// at 0.375 s the phase is 0.5 and alpha is 0.5*(1-cos π)=1.
			target.alpha = time;
		}
	}
}
