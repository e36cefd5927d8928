/*
 * Shows damage as a row of digit columns under one object. SetDepth must run first, because it
 * gives the sprites their depths and records the base and large sizes that Show applies. Show and
 * ShowSprite lay out and hide the columns, fill the needed ones and make only the first visible.
 * Update then reveals one more column every 0.1 seconds and raises the popup while it waits. When
 * every filled label reports finished and the time limit has passed, it hides everything and hands
 * itself back to the main or PvP popup pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// ダメージ表示させるオブジェクトです.
	/// </summary>
	public class DamagePopup : MonoBehaviour
	{
		/// <summary>
		/// 表示させるラベルたちです.
		/// </summary>
		[SerializeField]
		public GameObject[] Columns;

		protected const int START_DEPTH = 32768;

		/// <summary>
		/// Holds the labels filled by the last Show; Update waits for all of them to report
		/// finished.
		/// </summary>
		protected List<DamageLabel> mLabels = new List<DamageLabel>();
		protected float mStartTime;
		protected bool mIsRunnung;
		protected int mStrLength;
		/// <summary>
		/// Counts the columns visible so far; it starts at 1 because Show makes column 0 visible.
		/// </summary>
		protected int mStrShowCount;
		protected UISprite[] mSprites;
		/// <summary>
		/// Static, so it is shared by every popup; -1 means no popup has measured it yet.
		/// </summary>
		protected static int mColumnWidth = -1;
		protected int mBaseWidth;
		protected int mBaseHeight;
		protected int mLargeWidth;
		protected int mLargeHeight;

		/// <summary>
		/// Unity初期化時に呼ばれます.
		/// </summary>
		protected void Awake()
		{
			var columns = mSprites = GetComponentsInChildren<UISprite>();

			if (mColumnWidth == -1)
			{
				// The first popup to wake sets the column spacing for all later popups.
				mColumnWidth = columns[0].width;
			}

			mIsRunnung = false;
		}

		/// <summary>
		/// 表示するべき深度を設定します.
		/// </summary>
		/// <param name="depth">設定する深度.</param>
		/// <returns>設定後に次の深度.</returns>
		public int SetDepth(int depth)
		{
			var sprites = mSprites;
			var spriteCount = sprites.Length;
			for(int i = 0; i < spriteCount; i++)
			{
				// Depths run one per sprite: from depth 32010 with 8 sprites they are 32010 to
				// 32017, and the method returns 32018.
				sprites[i].depth = depth + i;
			}

			mBaseWidth = sprites[0].width;
			mBaseHeight = sprites[0].height;
			// Truncated to int: a base width of 40 gives a large width of 52.
			mLargeWidth = (int)(mBaseWidth * 1.3f);
			mLargeHeight = (int)(mBaseHeight * 1.3f);
	
			return depth + spriteCount;
		}

		/// <summary>
		/// ダメージを数字で表示します.
		/// </summary>
		/// <param name="value">表示したいダメージ.</param>
		/// <param name="parent">親のゲームオブジェクト.</param>
		/// <param name="isLarge">大きく表示するか.</param>
		public void Show(int value, GameObject parent, bool isLarge = false)
		{
			// Values above 9999999 are shown as 9999999, so the string has at most seven digits.
			// Columns needs at least that many entries.
			string valueStr = ((value <= 9999999) ? value : 9999999).ToString();
			int strLength = mStrLength = valueStr.Length;


			var columns = Columns;
			var columnCount = Columns.Length;

			// 揃える幅
			int width = mColumnWidth;
			if (isLarge)
			{
				width = (int)(width * 1.3f);
			}

			float posOffset = 0;

			for(int i = 0; i < columnCount; i++)
			{
				var obj = columns[i].gameObject;
				var tran = obj.transform;
				var pos = tran.localPosition;
				pos.x = posOffset;
				tran.localPosition = pos;
				obj.SetActive(false);
				// Columns sit at 0, width, 2×width and so on, all hidden until filled.
				posOffset += width;
			}

			// Centres the used columns around x 0. For three digits at width 40 the offset is 60 −
			// 20 = 40, so columns at 0, 40 and 80 move to −40, 0 and 40.
			float baseOffset = (strLength * width) / 2.0f - width / 2.0f;
			mLabels.Clear();

			for (int i = 0; i < strLength; i++)
			{
				GameObject columnObj = columns[i];
				var columnTran = columnObj.gameObject.transform;
				var columnPos = columnTran.localPosition;
				int number = int.Parse(valueStr.Substring(i, 1));
				var objTran = columnObj.transform.FindChild("DamageRelLabel");
				DamageLabel label = objTran.GetComponent<DamageLabel>();
				UISprite sprite = objTran.GetComponent<UISprite>();
				// Resets to the base size first, because a pooled sprite may still have the large
				// size from an earlier Show.
				sprite.width = mBaseWidth;
				sprite.height = mBaseHeight;
				if (isLarge)
				{
					sprite.width = mLargeWidth;
					sprite.height = mLargeHeight;
				}
				sprite.spriteName = number.ToString();
				columnPos.x -= baseOffset;
				columnTran.localPosition = columnPos;
				mLabels.Add(label);
			}

			var pPos = parent.transform.position;
			gameObject.transform.position = pPos;
			pPos = gameObject.transform.localPosition;
			// Moves to the parent's world position, then raises the popup 120 units in local
			// space.
			pPos.y += 120;
			gameObject.transform.localPosition = pPos;
			gameObject.SetActive(true);
			columns[0].SetActive(true);
			mStartTime = Time.time;
			mStrShowCount = 1;
			mIsRunnung = true;
		}

		/// <summary>
		/// 指定したSpriteをダメージとして表示します.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="spriteName"></param>
		public void ShowSprite(GameObject parent, string spriteName)
		{
			mStrLength = 1;

			var columns = Columns;
			var columnCount = Columns.Length;
			float posOffset = 0;

			for(int i = 0; i < columnCount; i++)
			{
				var obj = columns[i].gameObject;
				var tran = obj.transform;
				var pos = tran.localPosition;
				pos.x = posOffset;
				tran.localPosition = pos;
				// posOffset is never advanced here, so every column is placed at x 0 and hidden.
				obj.SetActive(false);
			}
			mLabels.Clear();

			GameObject columnObj = columns[0];
			var columnTran = columnObj.gameObject.transform;
			var columnPos = columnTran.localPosition;
			
			var objTran = columnObj.transform.FindChild("DamageRelLabel");
			DamageLabel label = objTran.GetComponent<DamageLabel>();
			UISprite sprite = objTran.GetComponent<UISprite>();
			sprite.spriteName = spriteName;
			// The sprite takes its own pixel size instead of the digit sizes set by SetDepth.
			sprite.MakePixelPerfect();
			columnTran.localPosition = columnPos;
			mLabels.Add(label);

			var pPos = parent.transform.position;
			gameObject.transform.position = pPos;
			pPos = gameObject.transform.localPosition;
			pPos.y += 120;
			gameObject.transform.localPosition = pPos;
			gameObject.SetActive(true);
			columns[0].SetActive(true);
			mStartTime = Time.time;
			mStrShowCount = 1;
			mIsRunnung = true;
		}

		/// <summary>
		/// フレーム更新.
		/// </summary>
		protected void Update()
		{
			if (mIsRunnung)
			{
				if (mStrLength > mStrShowCount)
				{
					// Reveals column k once more than 0.1×k seconds have passed, at most one
					// column per frame. Four digits show columns 1, 2 and 3 after 0.1, 0.2 and 0.3
					// seconds.
					if (Time.time - mStartTime > 0.1f * mStrShowCount)
					{
						Columns[mStrShowCount++].SetActive(true);
					}
				}
				else
				{
					// The popup ends only when all labels are finished and more than 0.1×length +
					// 1.0 seconds have passed, for example 1.4 seconds for four digits.
					if (mLabels.TrueForAll(t => t.isFinished) && 0.1f * mStrLength + 1.0f < Time.time - mStartTime)
					{
						// 表示が終了している
						var columns = Columns;
						var column_count = Columns.Length;
						for(int i = 0; i < column_count; i++)
						{
							var column_obj = columns[i].gameObject;
							column_obj.SetActive(false);
						}
						
						gameObject.SetActive(false);
						if (BattleContext.Contents == BattleContext.ContentType.MAIN)
						{
							BattleMainScene.Instance.DamagePopupManager.FreeObject(this);
						}
						else
						{
							BattlePvpScene.Instance.DamagePopupManager.FreeObject(this);
						}
						mIsRunnung = false;
					}
					else
					{
						Vector3 vec = gameObject.transform.localPosition;
						// Until then it rises 50 local units per second.
						vec.y += 50 * Time.deltaTime;
						gameObject.transform.localPosition = vec;
					}
				}
			}
		}
	}
} // end namespace Battle
