/*
 * Controls one map part's button look and the data its click sends. SetData stores the area data,
 * asks the event button for a defense-line record, and prefers that record as the click payload.
 * The button switches between its initial look, a current-battle look, and defense or recover
 * looks. Whenever a defense record exists, Update re-checks the state each frame against the event
 * button's time, swapping looks and adding or removing the mask from the shared light-dark pulse
 * on changes. mIsEmergency stops SetInitColor from overwriting a defense or recover look.
 */
using System;
using UnityEngine;



/// <summary>
/// クエストマップ パーツ。
/// </summary>
public class QuestMapParts : MonoBehaviour
{

	[Serializable]
	public struct Info
	{
		public string spriteName;  // スプライト名
		public Color color;        // ボタンの色
	}


	[SerializeField]
	private UISprite Background;       // ボタンの背景（外から）

	[SerializeField]
	private UIButton Button;           // パーツボタン（外から）

	[SerializeField]
	private Info Defense;              // 防衛情報（外から）

	[SerializeField]
	private Info Recover;              // 復旧情報（外から）

	[SerializeField]
	private Info Current;              // 現在の戦場（外から）

	[SerializeField]
	private UISprite Mask;             // マスク（外から）

	private QuestLightDark mLightDark;              // ライトダーク

	private string mOldBackgroundSpriteName;        // バックグラウンドスプライトの名前
	private Color mOldButtonColor;                  // ボタンカラー
	private bool mIsEmergency;                      // 緊急かどうか

	public Quest.AbstractAreaData AbAreaData;        // 戦場エリアデータ
	public Quest.AreaData AreaData;                 // 戦場のデータ
	public Quest.DefenseAreaData DefenseAreaData;   // 戦場防衛モード時のデータ

	// イベントボタン情報
	private QuestEventButton mEventButton;

	/// <summary>
	/// Starts Normal, so Update acts on the first move into Defense or Recover.
	/// </summary>
	private Quest.QuestStageButtonState state = Quest.QuestStageButtonState.Normal;

	/// <summary>
	/// 受け取ったデータを自身のデータに代入
	/// </summary>
	public void SetData( Quest.AreaData data )
	{
		AreaData = data;
		DefenseAreaData = mEventButton.GetDefenseAreaData( AreaData );
		// The cast gives both ?? operands one type; the defense record wins when present.
		AbAreaData = (Quest.AbstractAreaData)DefenseAreaData ?? AreaData;

		// Uncleared areas get the current-battle look; a defense or recover look applied below
		// replaces it.
		if ( !data.IsCleared )
		{
			SetCurrentColor();
		}

		if ( AbAreaData is Quest.DefenseAreaData )
		{
			SetDefenseDate( (Quest.DefenseAreaData)AbAreaData );
		}
	}

	public void SetDefenseDate( Quest.DefenseAreaData data )
	{
		// Defense is checked before recover, so a time that falls in both counts as defense.
		if ( data.IsInDefense( mEventButton.GetTime() ) )
		{
			state = Quest.QuestStageButtonState.Defense;
		}
		else if ( data.IsInRecover( mEventButton.GetTime() ) )
		{
			state = Quest.QuestStageButtonState.Recover;
		}
		else
		{
			state = Quest.QuestStageButtonState.Normal;
		}

		// Normal applies no look here, leaving whatever was set before.
		switch ( state )
		{
			case Quest.QuestStageButtonState.Defense:
				mLightDark.Add( Mask );
				SetDefenseColor();
				break;
			case Quest.QuestStageButtonState.Recover:
				mLightDark.Remove( Mask );
				SetRecoverColor();
				break;
		}
	}

	/// <summary>
	/// 現在の戦場のカラーに変更する
	/// </summary>
	public void SetCurrentColor()
	{
		SetColor( Current.spriteName, Current.color );
	}

	/// <summary>
	/// 最初のカラーをセットして、最初のカラーに変更する
	/// </summary>
	public void SetInitColor( string spriteName, Color color )
	{
		mOldBackgroundSpriteName = spriteName;
		mOldButtonColor = color;
		// While a defense or recover look shows, only the remembered values change; SetNormalColor
		// applies them when the state returns to Normal.
		if ( !mIsEmergency )
		{
			SetNormalColor();
		}
	}

	/// <summary>
	/// マップパーツで表示する値を初期化情報を作る
	/// </summary>
	void Awake()
	{
		// The initial look is read from the scene setup and stays until SetInitColor replaces it.
		mOldBackgroundSpriteName = Button.normalSprite;
		mOldButtonColor = Background.color;
		// The light-dark pulse is looked up under this hierarchy's root, and the event button is
		// the first one found in the scene.
		mLightDark = transform.root.GetComponentInChildren<QuestLightDark>();
		mEventButton = FindObjectOfType<QuestEventButton>();

		var button = GetComponentInChildren<UIButton>();
		// Set replaces any existing onClick delegates. The lambda reads AbAreaData at click time,
		// so it sends whichever data the state logic last chose.
		EventDelegate.Set( button.onClick, () =>
		{
			mEventButton.OnSelectArea( AbAreaData );			// 選択コールバックを送る
		});
	}

	void Update()
	{
		// Parts without defense data keep their look and skip the per-frame time checks.
		if ( DefenseAreaData == null )
		{
			return;
		}

		var prev = state;
		if ( DefenseAreaData.IsInDefense( mEventButton.GetTime() ) )
		{
			state = Quest.QuestStageButtonState.Defense;
		}
		else if ( DefenseAreaData.IsInRecover( mEventButton.GetTime() ) )
		{
			state = Quest.QuestStageButtonState.Recover;
		}
		else
		{
			state = Quest.QuestStageButtonState.Normal;
		}

		// Looks change only on a transition, not every frame.
		if ( prev != state )
		{
			if ( prev == Quest.QuestStageButtonState.Defense )
			{
				mLightDark.Remove( Mask );
			}

			// Leaving Defense or Recover for Normal restores the base area data and the remembered
			// look; a move into Recover keeps whichever data was chosen before.
			if ( ( prev != Quest.QuestStageButtonState.Normal ) && ( state == Quest.QuestStageButtonState.Normal ) )
			{
				AbAreaData = AreaData;
				SetNormalColor();
			}

			switch ( state )
			{
				case Quest.QuestStageButtonState.Defense:
					AbAreaData = DefenseAreaData;
					SetDefenseColor();
					mLightDark.Add( Mask );
					break;
				case Quest.QuestStageButtonState.Recover:
					SetRecoverColor();
					break;
			}
		}
	}


	/// <summary>
	/// 防衛カラーに変更する
	/// </summary>
	private void SetDefenseColor()
	{
		// Read by SetInitColor so a remembered look is not applied over this one.
		mIsEmergency = true;
		SetColor( Defense.spriteName, Defense.color );
	}

	/// <summary>
	/// 復旧カラーに変更する
	/// </summary>
	private void SetRecoverColor()
	{
		mIsEmergency = true;
		SetColor( Recover.spriteName, Recover.color );
	}

	/// <summary>
	/// 元いたカラーに変更する
	/// </summary>
	private void SetNormalColor()
	{
		mIsEmergency = false;
		SetColor( mOldBackgroundSpriteName, mOldButtonColor );
	}

	/// <summary>
	/// ボタンとバックグラウンドのスプライトとカラーを変更する
	/// </summary>
	private void SetColor( string spriteName, Color color )
	{
		Button.normalSprite = spriteName;
		Button.hoverSprite = spriteName;
		Button.pressedSprite = spriteName;
		Button.disabledSprite = spriteName;
		Background.color = color;
	}
}
