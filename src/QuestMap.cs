/*
 * Draws the quest map. Awake caches the button under each part. SetOpenQuestNumber then shows the
 * map, gives the closed look to every part from the given index on and disables its button, and
 * creates one line between each consecutive pair of parts. Lines into a closed part are grey, and
 * line depth rises with the start index from LineBaseDepth. Each call creates a fresh set of lines
 * under this transform.
 */
using System;
using UnityEngine;

/// <summary>
/// クエストマップ。
/// </summary>
public class QuestMap : MonoBehaviour
{
	[SerializeField]
	private QuestMapParts[] Parts;						// マップパーツ（外から）

	[SerializeField]
	private int LineBaseDepth = 200;                    // 線の描画優先度の基礎値

	[SerializeField]
	private string LineBaseName = "Line";               // 線の名前の基礎値

	[SerializeField]
	private GameObject LinePrefab;						// ライン（外から）

	[SerializeField]
	private Color LineGray;								// 開かれていない部分のライン色（外から）

	/// <summary>
	/// Applied to every part at or past the open number.
	/// </summary>
	[SerializeField]
	private PartsInfo Close;							// 開かれていない部分のボタン情報（外から）
														// （Defense、Current以外）

	[Serializable]
	public struct PartsInfo
	{
		public string spriteName;  // スプライト名
		public Color color;        // ボタンの色
	}

	/// <summary>
	/// Same order as Parts. It is filled in Awake, which runs at the latest when SetOpenQuestNumber
	/// activates the object, before the loop reads it.
	/// </summary>
	private UIButton[] mMapPartsButtons;


	// マップパーツ
	public QuestMapParts[] parts { get { return Parts; } }

	/// <summary>
	/// 開催中の戦場までパーツを表示する。
	/// </summary>
	/// <param name="number">開催中の戦場の番号</param>
	public void SetOpenQuestNumber( int number )
	{
		// マップを有効に
		gameObject.SetActive( true );

		// マップパーツの描画
		for ( int i = 0; i < parts.Length; ++i )
		{
			// With number 3 and five parts, parts 3 and 4 are closed; 0 closes all of them, and a
			// number at or above the count closes none.
			if ( i >= number )
			{
				parts[i].SetInitColor( Close.spriteName, Close.color );
				// 非表示になっているエリアに入れないように　クリックをはじく
				mMapPartsButtons[i].isEnabled = false;
			}
		}

		// マップラインの描画
		for ( int i = 1; i < parts.Length; ++i )
		{
			int preIndex = i - 1;

			// マップラインの複製
			var go = Instantiate( LinePrefab ) as GameObject;
			// Names end with the start part's index, so Line0 joins parts 0 and 1.
			go.name = LineBaseName + preIndex;
			go.transform.parent = transform;
			// Reparenting keeps the world transform, so the local scale is reset explicitly.
			go.transform.localScale = Vector3.one;

			// マップラインの設定
			var line = go.GetComponent<QuestMapLine>();
			// Endpoints are the two parts' local positions.
			line.SetLine( parts[preIndex].transform.localPosition, parts[i].transform.localPosition );

			// スプライトの設定
			var background = go.GetComponent<UIBasicSprite>();
			// The line into part i is grey when part i is closed, so the line from the last open
			// part to the first closed one is grey too.
			if ( i >= number )
			{
				background.color = LineGray;
			}
			// 始点のマップパーツの描画深度を上回るように
			background.depth = LineBaseDepth + preIndex;
		}
	}

	
	/// <summary>
	/// マップパーツのボタンを取得する。
	/// </summary>
	void Awake()
	{
		mMapPartsButtons = new UIButton[parts.Length];
		for ( int i = 0; i < parts.Length; i++ )
		{
			mMapPartsButtons[i] = parts[i].GetComponentInChildren<UIButton>();
		}
	}

	void Start()
	{

	}

	/// <summary>
	/// ボタンとバックグラウンドのスプライトとカラーを変更する
	/// </summary>
	private void SetSpriteName( UIButton button, UISprite background, PartsInfo partsInfo )
	{
		button.normalSprite = partsInfo.spriteName;
		button.hoverSprite = partsInfo.spriteName;
		button.pressedSprite = partsInfo.spriteName;
		button.disabledSprite = partsInfo.spriteName;
		background.color = partsInfo.color;
	}
}
