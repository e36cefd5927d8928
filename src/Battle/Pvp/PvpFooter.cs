using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Battle.Pvp
{
	/// <summary>
	/// PVPフッター
	/// </summary>
	public class PvpFooter : MonoBehaviour
	{
		/// <summary>
		/// 戦況テーブル。
		/// </summary>
		[SerializeField]
		protected CharacterInfoPanel[] Panels;

		/// <summary>
		/// 戦況リスト。
		/// </summary>
		protected List<CharacterInfoPanel> mCharacterInfoPanelList = new List<CharacterInfoPanel>();

		/// <summary>
		/// インスタンス。
		/// </summary>
		protected static PvpFooter mInstance;

		/// <summary>
		/// 更新フラグ。
		/// </summary>
		protected bool mUpdate;

		/// <summary>
		/// バトルターンのコントローラー
		/// </summary>
		protected PvpController mController;

		/// <summary>
		/// インスタンス。
		/// </summary>
		public static PvpFooter Instance
		{
			get {
				return mInstance;
			}
		}

		/// <summary>
		/// 起動処理。
		/// </summary>
		protected void Awake()
		{
			mInstance = this;
		}

		/// <summary>
		/// プレイヤー側初期化。
		/// </summary>
		protected void Start()
		{
			// The order of Panels sets which player each panel shows in Initialize.
			mCharacterInfoPanelList = Panels.ToList();
			mCharacterInfoPanelList.ForEach(p => p.Initialize());
		}

		/// <summary>
		/// 破棄処理。
		/// </summary>
		protected void OnDestroy()
		{
			Dispose();
			mInstance = null;
		}

		/// <summary>
		/// 初期化。
		/// </summary>
		public void Initialize(PvpController controller)
		{
			var scene = BattlePvpScene.Instance;
			List<Player> playerList = scene.Context.PlayerList;
			
			List<CharacterInfoPanel> panels = mCharacterInfoPanelList;
			// PlayerList must hold at least as many entries as there are panels; a null entry
			// hides its panel.
			for (int i=0; i<panels.Count; i++) {
				panels[i].SetPlayer(playerList[i]);
			}
			
			mUpdate = true;
			mController = controller;
		}

		/// <summary>
		/// 開放。
		/// </summary>
		public void Dispose()
		{
			mController = null;
			mUpdate = false;

			List<CharacterInfoPanel> panels = mCharacterInfoPanelList;
			for (int i=0; i<panels.Count; i++) {
				panels [i].Dispose ();
			}
			// After Dispose the list is empty, so a later Initialize binds no panels until Start
			// fills it again.
			panels.Clear();
		}
	}
}
