using UnityEngine;

namespace Battle.Main
{
	/// <summary>
	/// キャラ情報パネルのドラッグ＆ドロップ. Dragging a waiting character's panel onto an empty
	/// circle of the field sends the character out there (the circle under the finger is reported
	/// by StandingPosition.OnDragOver); dragging an on-field character's panel at least
	/// Const.SOTRIE_DRAG_ADJUST_VALUE away withdraws it, to return after the short interval.
	/// </summary>
	public class CharacterInfoDragDropItem : MonoBehaviour
	{
		public enum DragMode
		{
			NONE,		// ドラッグしていない
			SORTIE,		// 出撃
			WITHDRAWAL,	// 撤退
		}

		/// <summary>
		/// True while any panel is being dragged, so a press on another panel is not taken as a tap.
		/// </summary>
		public static bool IsDragDrop = false;

		protected CharacterInfoPanel mPanel;
		protected DragMode mDragMode = DragMode.NONE;
		protected Vector2 mTotalDrag;

		public void Awake()
		{
			mPanel = GetComponent<CharacterInfoPanel>();
		}

		public void OnDragStart()
		{
			BattleMainScene main = BattleMainScene.Instance;
			PlayerStatus info = main.PlayerStatusList[mPanel.PlayerListId];

			mTotalDrag = Vector2.zero;
			mDragMode = info.IsOnField ? DragMode.WITHDRAWAL : DragMode.SORTIE;
			mPanel.LastDragMode = mDragMode;
			IsDragDrop = true;

			if (DragMode.SORTIE == mDragMode)
			{
				// The circles show whether the dragged character suits them while this is set.
				main.DraggingCharacterId = mPanel.PlayerListId;
				main.DraggingHitCircleId = -1;
				main.IsDraggingCharacter = true;
			}
		}

		public void OnDrag(Vector2 delta)
		{
			mTotalDrag += delta;
		}

		public void OnDragEnd()
		{
			BattleMainScene main = BattleMainScene.Instance;
			PlayerStatus info = main.PlayerStatusList[mPanel.PlayerListId];
			// SortiePlayer and WithdrawalPlayer take the panel's index in the scene's panel list.
			int panelIndex = main.CharacterInfoPanelList.IndexOf(mPanel);

			if (DragMode.SORTIE == mDragMode)
			{
				int circleId = main.DraggingHitCircleId;
				main.IsDraggingCharacter = false;
				main.DraggingHitCircleId = -1;

				if (0 <= circleId)
				{
					// Same conditions as the sortie arrow of the panel; the character plays its
					// sortie voice itself once it has landed.
					if (info.IsOnField
					    || !info.CanSortie
					    || main.SummonPoints < info.SortieCost
					    || main.IsBlockUI
					    || main.IsJumpingEnemy
					    || BattleMainScene.GameState.ON_GAME != main.GameStatus
					    || null == main.SortiePlayer(panelIndex, (BattleMainScene.PositionName)circleId))
					{
						SoundManager.Play(SoundID.SE_0007, false, (int)SoundManager.PlayID.FirstPlay);
					}
				}
			}
			else if (DragMode.WITHDRAWAL == mDragMode && Const.SOTRIE_DRAG_ADJUST_VALUE <= mTotalDrag.magnitude)
			{
				if (info.IsOnField
				    && 0 < info.Hp
				    && 0 == (main.MaskFunction & Const.MASK_FUNCTION_PANEL_WITHDRAWAL)
				    && !main.IsLockSortie
				    && !main.IsBlockUI
				    && !main.IsJumpingEnemy
				    && BattleMainScene.GameState.ON_GAME == main.GameStatus)
				{
					main.PlayVoice(info.VoiceEscapeClip);
					main.WithdrawalPlayer(panelIndex, Const.SORTIE_REMAIN_TIME_SHORT);
				}
				else
				{
					SoundManager.Play(SoundID.SE_0007, false, (int)SoundManager.PlayID.FirstPlay);
				}
			}

			mDragMode = DragMode.NONE;
			IsDragDrop = false;
		}

		public void OnDestroy()
		{
			if (DragMode.NONE != mDragMode)
			{
				IsDragDrop = false;
			}
		}
	}
}
