/*
 * Drives one character panel of the PvP battle UI. Initialize takes the Id from the object's name,
 * sets gauge limits, caches the skill-frame tween and hides the panel. SetPlayer then binds a
 * Player, picks sprite names by the player's attribute color and shows the panel. While a player
 * is bound, Update calls UpdateStatus every frame to mirror HP, strength, return timer and
 * position into gauges, labels and tweens. OnClick passes the player to the static
 * OnClickInfoPanel callback only when battle and player state allow it, and plays a sound
 * otherwise.
 */
using UnityEngine;
using System;

namespace Battle.Pvp
{
	/// <summary>
	/// 戦況本体。
	/// </summary>
	public class CharacterInfoPanel : MonoBehaviour
	{
		/// <summary>
		/// パネル枠名前。
		/// </summary>
		protected const string FRAME_NAME = "battle_button_{0}_frame";

		/// <summary>
		/// {0} takes a COLOR_NAME entry and {1} the matching BASE_OFF_SUFFIX entry, so attribute 1
		/// yields battle_button_blue_bg and attribute 0 yields battle_button_red.
		/// </summary>
		protected const string PANEL_BASE_OFF_NAME = "battle_button_{0}{1}";
		/// <summary>
		/// パネルベース名前。
		/// </summary>
		protected const string PANEL_BASE_ON_NAME = "battle_button_{0}{1}_on";

		/// <summary>
		/// 出撃待機矢印名前。
		/// </summary>
		protected const string SORTIE_ARROW_NAME = "battle_arrow_{0}";

		/// <summary>
		/// 出撃待機ラベル名前。
		/// </summary>
		protected const string SORTIE_LABEL_NAME = "battle_taiki_{0}";
		
		/// <summary>
		/// スキル可能フレーム名前。
		/// </summary>
		protected const string SKILL_FRAME_NAME = "battle_button_{0}_frame_skill";

		/// <summary>
		/// 前列名前。
		/// </summary>
		protected const string COLUMN_FRONT_NAME = "battle_zenretu_{0}";

		/// <summary>
		/// 後列名前。
		/// </summary>
		protected const string COLUMN_BACK_NAME = "battle_kouretu_{0}";

	
		/// <summary>
		/// 強化ゲージ。
		/// </summary>
		[SerializeField] public Gauge StrengtheningGauge;

		/// <summary>
		/// Hpゲージ。
		/// </summary>
		[SerializeField] public Gauge HpGauge;

		/// <summary>
		/// 帰還ゲージ。
		/// </summary>
		[SerializeField] public Gauge ReturnGauge;
		
		/// <summary>
		/// コスト（除算）ラベル。
		/// </summary>
		[SerializeField] public Numerics CostNumeratorLabel;
		
		/// <summary>
		/// コスト（被除算）ラベル。
		/// </summary>
		[SerializeField] public Numerics CostDenominatorLabel;

		/// <summary>
		/// キャラクター画像。
		/// </summary>
		[SerializeField] public UITexture CharacterImage;

		/// <summary>
		/// パネルベースOff。
		/// </summary>
		[SerializeField] public UISprite PanelBaseOff;

		/// <summary>
		/// パネルベースOn。
		/// </summary>
		[SerializeField] public UISprite PanelBaseOn;

		/// <summary>
		/// パネルベース上部エッジ(ON用)。
		/// </summary>
		[SerializeField] public GameObject PanelBaseTopEdge;

		/// <summary>
		/// パネルベース左エッジ(ON用)。
		/// </summary>
		[SerializeField] public GameObject PanelBaseLeftEdge;

		/// <summary>
		/// パネルベース右エッジ(ON用)。
		/// </summary>
		[SerializeField] public GameObject PanelBaseRightEdge;

		/// <summary>
		/// ベストポジション。
		/// </summary>
		[SerializeField] public GameObject BestPosition;

		/// <summary>
		/// ベストポジションアイコン。
		/// </summary>
		[SerializeField] public UISprite[] BestPlaceIcons = new UISprite[6];

		/// <summary>
		/// 現在ポジションアイコン。
		/// </summary>
		[SerializeField] public TweenAlpha[] NowPlaceIcons = new TweenAlpha[6];

		/// <summary>
		/// パネル枠。
		/// </summary>
		[SerializeField] public UISprite PanelFrame;
		
		/// <summary>
		/// 出撃ラベル。
		/// </summary>
		[SerializeField] public UISprite SortieLabel;

		/// <summary>
		/// 前後列ラベル。
		/// </summary>
		[SerializeField] public UISprite ColumnLabel;
		
		/// <summary>
		/// スキル使用可能枠。
		/// </summary>
		[SerializeField] public UISprite CanSpecialSkillFrame;

		/// <summary>
		/// ノーマル材質。
		/// </summary>
		[SerializeField] public Material NormalMaterial;

		/// <summary>
		/// グレースケール材質。
		/// </summary>
		[SerializeField] public Material GrayScaleMaterial;

		/// <summary>
		/// ハイライト。
		/// </summary>
		[SerializeField] public UISprite Hilight;

		/// <summary>
		/// デバッグラベル。
		/// </summary>
		[SerializeField] public UILabel DebugLabel;
	
		/// <summary>
		/// ID本体。
		/// </summary>
		/// <value>The id.</value>
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// プレイヤー情報。
		/// </summary>
		protected Player mPlayer;

		/// <summary>
		/// ウィンドウのクリック時に実行するアクションを格納する変数。
		/// </summary>
		/// <value>The on click window.</value>
		public static Action<CharacterAbstract> OnClickInfoPanel
		{
			get;
			set;
		}

		/// <summary>
		/// 各色の色名。
		/// </summary>
		protected readonly string[] COLOR_NAME = {
			"red",
			"blue",
			"green",
			"yellow",
			"violet",
			"gray"
		};

		/// <summary>
		/// 各色のオフ背景接尾語。
		/// </summary>
		protected readonly string[] BASE_OFF_SUFFIX = {
			String.Empty,
			"_bg",
			String.Empty,
			String.Empty,
			String.Empty,
			"_bg"
		};

		/// <summary>
		/// スキル可能でのみ発動するトゥイーン
		/// </summary>
		protected TweenAlpha mSkillFrameTween;

		/// <summary>
		/// 起動処理。
		/// </summary>
		protected void Awake()
		{
			// Stays hidden until SetPlayer receives a non-null player.
			gameObject.SetActive(false);

			if (null != DebugLabel){
				DebugLabel.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// 毎フレーム更新処理。
		/// </summary>
		protected void Update()
		{
			Player player = mPlayer;
			if (null != player)
			{
				// Runs every frame, so the panel follows the player's state without being notified
				// of changes.
				UpdateStatus();

				if (player.LocalId != -1)
				{
					// MatchPositionList must be no longer than BestPlaceIcons, which holds six
					// entries by default.
					for (int i = 0; i < player.MatchPositionList.Length; i++)
					{
						BestPlaceIcons[i].alpha = player.MatchPositionList[i] ? 1 : 0;
					}
				}
			}
		}

		/// <summary>
		/// クリック時の処理。
		/// </summary>
		protected void OnClick()
		{
			var scene = BattlePvpScene.Instance;
			var controller = scene.Controller;
			var party = controller.PlayerParty;
			var player = mPlayer;

			// パーティ入れ替え処理中は無効
			if (PvpController.GameStatus.ON_GAME == controller.Status
			    && 5 == player.StrengthLevel
			    && controller.IsAcceptUserInput
			    && controller.IsAcceptCharacterAction
			    && false == party.IsRotating
			    && false == party.IsShuffling
			    && false == player.IsLockAttack
			    && player.IsAlive) {
				// Reached only when the game is on, input and character actions are accepted, the
				// party is neither rotating nor shuffling, and the player is alive, not
				// attack-locked and at strength level 5; with no handler assigned the click does
				// nothing.
				if (null != OnClickInfoPanel) {
					OnClickInfoPanel(player);

				}
			}else{
				// Any failed condition plays this sound instead of forwarding the click.
				SoundManager.Play(SoundID.SE_0007, false, 2);
			}
		}

		/// <summary>
		/// 初期化。
		/// </summary>
		public void Initialize()
		{
			// The first character of the object name must be a digit, e.g. a panel named 3Panel
			// gets Id 3; otherwise int.Parse throws.
			Id = int.Parse(transform.name.Substring(0, 1));

			// Five matches the top strength level that UpdateStatus checks.
			StrengtheningGauge.Max = 5;		// 強化ゲージ 
			ReturnGauge.Max = 1;		// 帰還ゲージMax値

			// Must be cached before UpdateStatus runs, because UpdateStatus reads this tween's to
			// value to track the skill-frame state.
			mSkillFrameTween = CanSpecialSkillFrame.GetComponent<TweenAlpha>();// スキルフレームのTween

			SetPlayer(null);
		}

		/// <summary>
		/// 開放。
		/// </summary>
		public void Dispose()
		{
			// After this, Update skips all work because mPlayer is null.
			CharacterImage.mainTexture = null;
			mPlayer = null;
		}

		/// <summary>
		/// プレイヤーのセット
		/// </summary>
		public void SetPlayer(Player player)
		{
			mPlayer = player;

			if (null == player)
			{
				gameObject.SetActive(false);
			}
			else
			{
				// The attribute value indexes COLOR_NAME and BASE_OFF_SUFFIX, so it must lie
				// between 0 and 5.
				int attr = (int)player.Attribute;

				//パネル名の描画
				PanelBaseOff.spriteName = String.Format(PANEL_BASE_OFF_NAME, COLOR_NAME[attr], BASE_OFF_SUFFIX[attr]);
				// The On variant appends _on, e.g. attribute 1 gives battle_button_blue_bg_on.
				PanelBaseOn.spriteName = String.Format(PANEL_BASE_ON_NAME, COLOR_NAME[attr], BASE_OFF_SUFFIX[attr]);
				PanelFrame.spriteName = String.Format(FRAME_NAME, COLOR_NAME[attr]);

				// スキル発動可能時のフレーム
				CanSpecialSkillFrame.spriteName = String.Format(SKILL_FRAME_NAME, COLOR_NAME[attr]);

				string columnName = (player.IsVanguad) ? COLUMN_FRONT_NAME : COLUMN_BACK_NAME;
				ColumnLabel.spriteName = String.Format(columnName, COLOR_NAME[attr]);

				// 画像の変更
				CharacterImage.mainTexture = player.PanelImageTexture;

				// Refreshing before SetActive means the first visible frame already shows current
				// values.
				UpdateStatus();
				gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// メニュー状態を更新。
		/// </summary>
		protected void UpdateStatus()
		{
			Player player = mPlayer;
			
			if (null != player)
			{
				// HPゲージ
				int hp = player.Hp;
				int maxHp = (int)player.MaxHp;

				HpGauge.Max = maxHp;
				HpGauge.Current = hp;

				// 強化ゲージ
				int strengthLevel = player.StrengthLevel;

				// At level 5 the numerator shows StrengthCostList[5] instead of the level-up
				// timer, so StrengthCostList needs at least six entries and the level must stay
				// within 0 to 5.
				CostNumeratorLabel.Text = (strengthLevel >= 5)
						? player.StrengthCostList [5].ToString ()
						: player.LevelUpTimer.ToString();

				CostDenominatorLabel.Text = player.StrengthCostList [strengthLevel].ToString ();
	
				StrengtheningGauge.Current = strengthLevel;
				
				// スキル可能時のトゥイーン
				if (strengthLevel == 5 && mSkillFrameTween.to == 0) {
					// The tween's to value acts as a state flag, 0 for idle and 1 for pulsing, so
					// starting the ping-pong at level 5 and stopping it below 5 each happen once
					// per change, not every frame.
					mSkillFrameTween = TweenAlpha.Begin (CanSpecialSkillFrame.gameObject, 1f, 0f);
					mSkillFrameTween.style = UITweener.Style.PingPong;
					mSkillFrameTween.to = 1f;
					mSkillFrameTween.from = 0f;
				}
				else if (strengthLevel < 5 && mSkillFrameTween.to == 1) {
					// 非スキル可能時
					mSkillFrameTween.to = 0f;
					// Once toward 0 lets the frame fade out and stop.
					mSkillFrameTween.style = UITweener.Style.Once;
				}

				// ポジションアイコン
				for (int j = 0; j < 6; j++) {
					// Same flag rule: the icon at PositionId pulses and any other icon still at 1
					// fades out once; e.g. when PositionId moves from 2 to 4, icon 2 fades and
					// icon 4 starts pulsing, and a PositionId outside 0 to 5 fades every icon.
					TweenAlpha tween = NowPlaceIcons[j];
					// 今回出撃時
					if (tween.to == 0 && player.PositionId == j) {
						tween = TweenAlpha.Begin(tween.gameObject, tween.duration, 1f);
						tween.style = UITweener.Style.PingPong;
					// 出撃後消える
					} else if (tween.to == 1 && player.PositionId != j) {
						tween = TweenAlpha.Begin(tween.gameObject, tween.duration, 0f);
						tween.style = UITweener.Style.Once;
					}
				}

				// 帰還ゲージ
				if (player.Status == 7) {
					// While Status is 7 the gauge follows ReturnTimer against the sortie remain
					// time; after leaving that status it is reset to 0 once.
					ReturnGauge.SetValue(player.ReturnTimer, Const.PVP_BATTLE_SORTIE_REMAIN_TIME);

				} else if (0 < ReturnGauge.Current) {
					ReturnGauge.Current = 0;

				}

				// HPゲージ色変更
				string barName = string.Empty;
		
				// Poison takes precedence over the HP ratio; otherwise, with maxHp 100, hp 50
				// keeps the default bar, hp 30 gives yellow and hp 10 gives red.
				if (player.IsPoison) {
					barName = "battle_gauge_hp_bar_purple";

				} else if (0.5f <= (float)hp / (float)maxHp) {
					barName = "battle_gauge_hp_bar";

				} else if (0.2f <= (float)hp / (float)maxHp) {
					barName = "battle_gauge_hp_bar_yellow";

				} else {
					barName = "battle_gauge_hp_bar_red";
	
				}

				if (HpGauge.BarSprite.spriteName != barName) {
					HpGauge.BarSprite.spriteName = barName;
				}

				// 生存中表示、非表示
				string columnName = string.Empty;

				// The column label is rewritten every frame while alive, so a change of IsVanguad
				// shows at once; enabled is toggled only when it differs.
				if (player.IsAlive) {
					// 生存中は前後列を表示
					if (!ColumnLabel.enabled){
						ColumnLabel.enabled = true;
					}

					columnName = (player.IsVanguad) ? COLUMN_FRONT_NAME : COLUMN_BACK_NAME;
					ColumnLabel.spriteName = String.Format(columnName, COLOR_NAME[(int)player.Attribute]);

				} else {
					// 死亡中はラベルを非表示
					if (ColumnLabel.enabled){
						ColumnLabel.enabled = false;
					}

				}
			}
		}
	}
}
