/*
 * Shows a background texture and an open-period label for the active area banner. It uses the
 * event button's defense-line data when there is one, and otherwise the banner's own area data.
 * The sprite stays disabled from Awake until the first OnNumber or OnClickEvent call, and each of
 * those calls reloads the texture. OnClickEvent also shows the map only for the Event category.
 * SetViewTerm is static and hides the label's parent unless both times are set.
 */
using System;
using UnityEngine;



/// <summary>
/// 戦場背景画像。
/// </summary>
[RequireComponent( typeof( UIBasicSprite ) )]
public class QuestBackground : MonoBehaviour
{
	/// <summary>
	/// Month, day and hour are written without padding, and minutes always take two digits.
	/// </summary>
	private const string TERM_FORMAT = "yyyy/M/d H:mm";

	[SerializeField]
	private GameObject Map;                            // マップ（外から）

	[SerializeField]
	private QuestScene Scene;							// クエストシーン（外から）

	[SerializeField]
	private QuestEventButton EventButton;				// イベントボタン（外から）

	[SerializeField]
	private UILabel TimeLimitLabel;                     // 開催期間（外から）

	private UIBasicSprite mBasicSprite;


	public void OnNumber( int number )
	{
		SetTexture();
	}

	public void OnClickEvent( Quest.MenuCategory category )
	{
		switch ( category )
		{
			case Quest.MenuCategory.Event:
				Map.SetActive( true );
				break;
			default:
				Map.SetActive( false );
				break;
		}

		SetTexture();
	}



	private void Awake()
	{
		mBasicSprite = GetComponent<UIBasicSprite>();
		// Kept disabled so nothing draws before SetTexture has picked a texture.
		mBasicSprite.enabled = false;
	}

	private void SetTexture()
	{
		mBasicSprite.enabled = true;

		QuestAreaBanner banner = EventButton.GetActiveWheel().areaBannerActive;              // 戦場バナー

		Quest.AbstractAreaData data = EventButton.GetDefenseAreaData( banner.AreaData );     // 防衛ラインデータ
		// No defense-line record for this area, so the banner's own area data supplies the
		// background path.
		if ( data == null )
		{
			data = banner.AreaData;
		}

		string path = data.GetBgPath();
		// A null path leaves whatever texture was set before.
		if ( path != null )
		{
			mBasicSprite.mainTexture = Scene.context.Assets[path] as Texture;
		}
		// The period always comes from the banner's base area data, even when the texture came
		// from defense data.
		SetViewTerm( TimeLimitLabel, banner.AreaData.DisplayOpenTime, banner.AreaData.DisplayCloseTime );
	}

	public static void SetViewTerm( UILabel label, DateTime start, DateTime end )
	{
		// 表示時間設定
		DateTime defaultTime = new DateTime();
	
		// A DateTime left at its default value counts as unset, and both ends must be set for the
		// period to show.
		var isView = ( start.CompareTo( defaultTime ) != 0 ) && ( end.CompareTo( defaultTime ) != 0 );
		// The label's parent is toggled, not the label itself.
		label.transform.parent.gameObject.SetActive( isView );
		if ( !isView )
		{
			return;
		}
		
		label.text = start.ToString( TERM_FORMAT ) + "～" + end.ToString( TERM_FORMAT );
	}
}
