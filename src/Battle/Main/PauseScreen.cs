/*
 * Fills a pause panel with the current quest's names, AP cost, difficulty, drops so far, items
 * used and victory condition, all read from BattleMainScene.Instance, and then shows it. Each
 * label is optional, and an unassigned one is skipped. Open clears IsDone and the buttons set it,
 * which is how callers such as MenuScreen.Run know the panel is finished. Close only hides the
 * object.
 */
using UnityEngine;

namespace Battle.Main
{
	public class PauseScreen : MonoBehaviour
	{
		//!< ラベル - チャプター名
		[SerializeField] public UILabel ChapterName = null;
		//!< ラベル - クエスト名
		[SerializeField] public UILabel QuestName = null;
		//!< ラベル - 消費AP
		[SerializeField] public UILabel ApCost = null;
		//!< ラベル - クエスト難度
		[SerializeField] public UILabel QuestDifficulty = null;

		//!< ラベル - ドロップ - Nアイテム
		[SerializeField] public UILabel DropN = null;
		//!< ラベル - ドロップ - Rアイテム
		[SerializeField] public UILabel DropR = null;
		//!< ラベル - ドロップ - SRアイテム
		[SerializeField] public UILabel DropSR = null;
		//!< ラベル - ドロップ - SSRアイテム
		[SerializeField] public UILabel DropSSR = null;

		//!< ラベル - ドロップ - 貢献（ゴールド）
		[SerializeField] public UILabel DropCoin = null;
		//!< ラベル - ドロップ - 経験値（キャラクター）
		[SerializeField] public UILabel DropExp = null;

		//!< ラベル - ドロップ - 強化タブレット
		[SerializeField] public UILabel UseItemTablet = null;
		//!< ラベル - ドロップ - 防護結晶
		[SerializeField] public UILabel UseItemGuard = null;

		//!< ラベル - 勝利条件
		[SerializeField] public UILabel VictoryNecessary = null;

		/// <summary>
		/// Both tables are indexed by Difficulty minus 1, so Difficulty must be 1 to 3. An
		/// IsNagoyaQuest quest uses the second table instead: Difficulty 2 picks the second entry
		/// of whichever table applies.
		/// </summary>
		public readonly string[] QUEST_DIFFICULTY = new string[]{
			"通常",
			"困難",
			"鬼難"
		};
		public readonly string[] QUEST_DIFFICULTY_NAGOYA = new string[]{
			"鬼難",
			"超鬼難",
			"絶鬼難"
		};

		public bool IsDone
		{
			get;	set;
		}

		protected virtual void Awake()
		{
			// 初期位置を画面左下に
			transform.position = Vector3.zero;
		}

		public virtual void Open()
		{
			BattleMainScene scene = BattleMainScene.Instance;
			QuestInfo questInfo = BattleMainScene.Instance.Context.QuestInfo;

			//////////////////////////////////////////////////////////////////////
			// 1. ステージ情報（左側ビュー）
			//////////////////////////////////////////////////////////////////////
			// チャプター名
			if (null != ChapterName)
			{
				ChapterName.text = questInfo.ChapterName;
			}

			// クエスト名
			if (null != QuestName)
			{
				QuestName.text = questInfo.QuestName;
			}

			// 消費AP
			if (null != ApCost)
			{
				ApCost.text = questInfo.ConsumAp.ToString();
			}

			// クエスト難易度
			if ((null != QuestDifficulty) && (0 < questInfo.Difficulty))
			{
				// A Difficulty of 0 or less leaves the label unchanged.
				string difficulty = QUEST_DIFFICULTY[questInfo.Difficulty - 1];
				if (questInfo.IsNagoyaQuest)
				{
					difficulty = QUEST_DIFFICULTY_NAGOYA[questInfo.Difficulty - 1];
				}
				QuestDifficulty.text = difficulty;
			}

			//////////////////////////////////////////////////////////////////////
			// 2. ドロップ情報の表示（右側ビュー）
			//////////////////////////////////////////////////////////////////////
			// Nドロップ
			if (null != DropN)
			{
				// DropItem holds counts for N, R, SR and SSR at indices 0 to 3, so it needs at
				// least four entries.
				DropN.text = scene.DropItem[0].ToString();
			}

			// Rドロップ
			if (null != DropR)
			{
				DropR.text = scene.DropItem[1].ToString();
			}

			// SRドロップ
			if (null != DropSR)
			{
				DropSR.text = scene.DropItem[2].ToString();
			}

			// SSRドロップ
			if (null != DropSSR)
			{
				DropSSR.text = scene.DropItem[3].ToString();
			}

			// ゴールド
			if (null != DropCoin)
			{
				DropCoin.text = string.Format("{0}G", scene.DropGold);
			}

			// キャラ経験値
			if (null != DropExp)
			{
				DropExp.text = string.Format("{0}pt", scene.DropExp);
			}

			// 使用した強化タブレット
			if (null != UseItemTablet)
			{
				// The scene only reports whether a tablet was used, so the count shown is always 0
				// or 1. The guard crystal below works the same way.
				int numOfUsingItemTablet = 0;
				if (scene.IsUsingItemTablet)
				{
					numOfUsingItemTablet = 1;
				}

				UseItemTablet.text = string.Format("{0}個使用", numOfUsingItemTablet);
			}

			// 使用した防護結晶
			if (null != UseItemGuard)
			{
				int numOfUsingItemProtection = 0;
				if (scene.IsUsingItemProtection)
				{
					numOfUsingItemProtection = 1;
				}

				UseItemGuard.text = string.Format("{0}個使用", numOfUsingItemProtection);
			}

			//////////////////////////////////////////////////////////////////////
			// 2. ミッション情報（右側ビュー）
			//////////////////////////////////////////////////////////////////////
			// 勝利条件
			if (null != VictoryNecessary)
			{
				// Example: a WayLength of 300 and 5 entries in EnemyStatusList fill 300 and 5 into
				// the goal text.
				VictoryNecessary.text = string.Format("{0}m進行される前に、敵を{1}体倒せ！", scene.WayLength, scene.EnemyStatusList.Count);
			}

			// IsDone is cleared at the end, so a flag left from an earlier close does not end the
			// next wait at once.
			gameObject.SetActive(true);
			IsDone = false;
		}

		public virtual void Close()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// A button wired here ends the wait in MenuScreen.Run without setting a return code, so
		/// Code stays UNKNOWN.
		/// </summary>
		public void OnClickButton()
		{
			SoundManager.Play(SoundID.SE_0015, false, 2);
			
			IsDone = true;
		}
	}
}
