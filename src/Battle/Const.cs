/*
 * Holds the fixed values the battle code shares: error codes, storage keys, timings, sprite,
 * effect, layer and animation names, message templates, and bit masks that switch single UI parts
 * and battle functions on or off. Most members are compile-time constants, which the compiler
 * copies into every place that uses them, so callers take a changed value only when they are
 * rebuilt. The static readonly fields further down are different: they are parsed from
 * MstBattleSettingParams and MstPvPSettingParam entries when the class is first initialised, so
 * master data must be loaded before any of them is read. If int.Parse or float.Parse rejects an
 * entry, the exception is thrown there and the whole type becomes unusable. Many parsed values are
 * divided by 100 to turn a percentage into a rate (20 becomes 0.2). The PvP sortie and
 * first-attack times are divided by 1000 to turn milliseconds into seconds (1500 becomes 1.5).
 */
namespace Battle
{
	using UnityEngine;
	using System.Collections.Generic;

	// Battle全体で使う定数クラス
	public static class Const
	{
		// エラーコード
		public const int	BATTLE_NO_TMPDATA_ERROR				= 90428;		/// バトル中断データが空だったときのエラー
		public const int	STONE_SHORTAGE_ERROR				= 90303;		/// 鬼呪石不足エラー
		public const int	BATTLE_END_OF_EVENT_ERROR			= 90433;		/// イベント終了エラー
        /// <summary>
        /// The PvP codes sit in a 100000 range, apart from the 90000-range codes above.
        /// BATTLE_END_OF_EVENT_ERROR (90433) and ERROR_END_OF_EVENT further down (1) hold different
        /// values, so one cannot stand in for the other.
        /// </summary>
        public const int	ERROR_CODE_PVP_NOT_OPEN_ERROR		= 100001;       /// 大会開催外エラー
        public const int	ERROR_CODE_PVP_IN_THE_AGGREGATE_ERROR= 100002;		/// 集計中エラー
		public const int	ERROR_CODE_PVP_PARTY_NOT_ENOUGH_ERROR= 100005;		/// そもそも出陣できる部隊がない
        public const int	ERROR_CODE_PVP_NOBODY_RIVAL_ERROR	= 100016;		/// 対戦相手はもう大会から撤退
		public const int	ERROR_CODE_PVP_ADMIN_CLOSE_ERROR	= 100027;		/// 施策都合のためローカルロック
		public const int	ERROR_CODE_PVP_BATTLE_CANT_GET_RIVAL_DATA_ERROR = 100034;	// ライバルリストの取得エラー

		// コンフィグ情報
		public const string	KEY_CONFIG_PLAY_SPEED		= "battle_config_play_speed";

		// セーブデータキー
		public const string	KEY_MAIN_SAVE_DATA			= "battle_main_tmp_data";
		/// <summary>
		/// The string differs from KEY_MAIN_SAVE_DATA, so data stored under one key does not
		/// overwrite data stored under the other.
		/// </summary>
		public const string	KEY_PVP_SAVE_DATA			= "battle_pvp_tmp_data";

		//	最大編成人数
		public const int MAX_DECK_MEMBER = 5;

		// 文字列で書いていた箇所を定数化
		public const int MAX_PLACE = 6;
		public const int MAX_STRENGTH_LEVEL = 5;
		public const int MAX_DAMAGE_POPUP = 30;
		public const int MAX_DAMAGE_EFFECT = 10;
		public const float LARGE_DAMAGE_POP_SIZE = 1.3f;			// 大ダメージのときに、ダメージポップをちょっとだけ大きく設定
		public const int MAX_PARAM_FLUCTUATE_EFFECT = 20;
		/// <summary>
		/// This has the same value as MAX_DECK_MEMBER, so the ATTRIBUTE_ALL and TYPE_ boundary
		/// covers a full five-member formation.
		/// </summary>
		public const int LEADER_SKILL_ATTRIBUTE_MANY = 5;			// リーダースキル判定時の編成数が5以下かどうかの境界値 ATTRIBUTE_ALLとTYPE_***
		public const int LEADER_SKILL_ATTRIBUTE_FEW = 3;			// リーダースキル判定時の編成数が3以下かどうかの境界値 ATTRIBUTE_3
		// シャッフル加速率を定数化。
		public const int TUTORIAL_MOVE_GAUGE_FAST_RATE = 5; 
		// コンボゲージ加速率を定数化。
		public const int TUTORIAL_CHAIN_GAUGE_FAST_RATE = 10;
		// チャージ加速率を定数化。
		public const int TUTORIAL_SUMMON_POINT_FAST_RATE = 3;
		// 出陣タイミングの判定での移動判定を定数化。
		public const int TUTORIAL_SORTIE_FINGER_LENGTH = 180;
		// プレイヤー、エネミー、PVPの攻撃間隔係数
		public const int PLAYER_ATTACK_RAND_RANGE = 2;
		/// <summary>
		/// The enemy and PvP ranges are equal at 19 and much wider than the player's 2, but they
		/// are separate constants, so changing one leaves the other as it is.
		/// </summary>
		public const int ENEMY_ATTACK_RAND_RANGE = 19;
		public const int PVP_ATTACK_RAND_RANGE = 19;
		// UIのフェード速度
		public const float UI_FADE_SPEED_BASE = 12.0f;
		// 現在アイコンのDepth
		public const int CURRENT_ICON_DEPTH = 150;
		// キャラクター画像の透明度
		public const float CHARACTER_IMAGE_ALPHA_VALUE = 0.33f;

		// 背景スクロール用定数
		public const float BACKGROUND_SCROLL_WALK		= 1.0f;
		public const float BACKGROUND_SCROLL_STOP		= 0.0f;
		public const float BACKGROUND_SCROLL_JUMP		= 40.0f;

		// 敵が歩行等で移動するまでの時間
		public const float ENEMY_MOVE_TIME				= 1.75f;
		// プレイヤーが移動し始めるまでの時間
		public const float PLAYER_MOVE_START_TIME		= 0.75f;

		// 必殺技のコスト（半分）
		public const float SPECIAL_SKILL_HARF_COST_RATE = 0.5f;

		// プレイヤー移動の際の敵の間隔調整用定数
		public const float PLAYER_SHUFFLE_HEIGHT		= 0.3f;
		// プレイヤー移動の間隔調整用定数
		public const float PLAYER_SHUFFLE_TIME			= 0.3f;

		// 前衛唯一生存状態再シャッフルで、唯一生存していた背面フィールドのキャラクターを一瞬だけフラッシュさせる時間
		public const float CIRCLE_MATCH_FLASH_TIME		= 0.4f;
		// 前衛唯一生存状態再シャッフルで、唯一生存していた背面フィールドのキャラクターの変更時間
		public const float CIRCLE_MATCH_CHANGE_TIME		= 0.2f;

		// 攻撃面フィールドのスクロールスピード。バックグランドと連動するため移動させない
		public const float BACKGROUND_SCROLL_REVERSE	= 1.0f;

		// あらゆるフィールドにいる敵の歩行『1.0s』
		public const float ENEMY_WALK_SPEED				= 1.0f;
		// メンバーパネルのベースDepth
		public const int MEMBER_PANEL_BASE_DEPTH		= 207;
		public const float SOTRIE_DRAG_ADJUST_VALUE		= 45f;
		// HP黒ゲージの減少スピード
		public const float HP_BACK_GAUGE_SPEED			= 0.25f;

		/// <summary>
		/// Unlike the float second values around it, this is an integer in milliseconds: 700 ms is
		/// 0.7 s.
		/// </summary>
		public const int ATTACK_COUNT_DAMAGEPOP_DELAY	= 700;//ms

		public const float ROTATE_TWEEN_TIME			= 0.5f;		// 出陣面を回転させる時間
		public const float ROTATE_MOVE_DIVIDE = 4f;                 // 回す際に移動させるときに　直線を　45度前 ~ 1/4回す　で処理する範囲を左右に分割する数

		//　アイコンが移動にかかる時間
		public const float ICON_MOVE_TIME				= 6.0f;
		//　アイコンがジワッと大きくなる時間
		public const float ICON_EXPANSION_TIME			= 1.5f;
		//　アイコンが大きくなる率
		public const float ICON_EXPANSION_SCALE			= 2.0f;

		/// <summary>
		/// The three values are ordered weak 0 &lt; same 1 &lt; strong 2, so a larger number always
		/// means a more favourable matchup.
		/// </summary>
		public const int ATTR_STRONG_NUM				= 2;			// 有利属性
		public const int ATTR_NORMAL_NUM				= 1;			// 同属性
		public const int ATTR_WEAK_NUM					= 0;			// 不利属性

		// ボスかどうかのアイコンオンオフ
		public const string ENEMY_ICON_ON				= "battle_header_enemyposition";
		public const string ENEMY_ICON_OFF				= "battle_header_enemyposition_off";
		public const string BOSS_ICON_ON				= "battle_header_enemyposition_boss";
		public const string BOSS_ICON_OFF				= "battle_header_enemyposition_boss_off";

		//ドロップアイテムのアイコン名
		public const string COIN_UP_NUMBER_NAME			= "coin_up_number_"; 
		public const string DROP_ITEM_STONE_NAME		= "item_icon_501000";
		public const string DROP_ITEM_MEDAL_NAME		= "item_icon_501005";
		public const string DROP_ITEM_COIN_NAME			= "item_icon_501004";
		public const string DROP_ITEM_EXP_NAME			= "item_icon_501003";
		
		// 警告アニメーションのトリガー名
		public const string WARNING_TRIGGER_IDLE	= "Idle";
		/// <summary>
		/// These strings name animation triggers, and trigger names are matched as exact,
		/// case-sensitive strings. Renaming a trigger in the animation setup therefore needs the
		/// same change here.
		/// </summary>
		public const string WARNING_TRIGGER_YELLOW	= "WarningYellow";
		public const string WARNING_TRIGGER_RED		= "Warning";

		public const int PANEL_GRAY_ID = 5;

		//ドロップ等で使用するカテゴリ
		public const int REWARD_CATEGORY_STONE	= 1; 
		public const int REWARD_CATEGORY_MEDAL	= 2;
		public const int REWARD_CATEGORY_CARD	= 3;
		public const int REWARD_CATEGORY_ITEM	= 4;	
		public const int REWARD_CATEGORY_GOLD	= 5;
        /// <summary>
        /// The categories run from 1 to 6 and no category uses 0.
        /// </summary>
        public const int REWARD_CATEGORY_CARD_EXP = 6;

		// 階級ＩＤ
		public const int GRADE_ID_PRIVATE = 401001;
		
		// 基本アイテムのID
		public const string ITEM_ID_POWERUP = "501001";
		public const string ITEM_ID_PROTECTION = "501002";

		/// <summary>
		/// These are plain sequential states 0, 1 and 2, not bit flags like the MASK_ values below.
		/// For example, 1 | 2 gives 3, which is none of them.
		/// </summary>
		public const int REWARD_NOT_GET_FLAG = 0;
		public const int REWARD_GET_FLAG = 1;
		public const int REWARD_ACQUIRED_FLAG = 2;

		public const int CONTINUE_CONSUM_STONE_NUM = 1; 
		public const int CONTINUE_EXCHANGE_STONE_TYPE = 2;		/// コンティニューでの鬼呪石の使い道 (ExchangeStone の action_type)
		public const int ITEM_RARYTY_COUNT = 4;

		// ゲージアニメーション関連
		// 緑ゲージ切り替えの境界値
		public const float HP_GAUGE_BORDER_GREEN  = 0.5f;
		// 黄ゲージ切り替えの境界値
		public const float HP_GAUGE_BORDER_YELLOW = 0.2f;

		// ゲージ色
		// 緑ゲージ
		public const string HP_GAUGE_GREEN			= "battle_gauge_hp_bar";
		// 黄ゲージ
		public const string HP_GAUGE_YELLOW			= "battle_gauge_hp_bar_yellow";
		// 赤ゲージ 
		public const string HP_GAUGE_RED			= "battle_gauge_hp_bar_red";
		// 紫（毒）ゲージ
		public const string HP_GAUGE_PURPLE			= "battle_gauge_hp_bar_purple";

		public const float CHARACTER_LOWEST_DISTANCE	= 0.02f;

		// 背面表示になった敵の移動スピード
		public const float BEHIND_ENEMY_MOVE_SPEED		= 1.5f;
		// 警告アイコン点滅効果の点滅時間
		public const float WARNING_LENGTH_YELLOW		= 0.4f;
		/// <summary>
		/// This is half the yellow length, so the red warning blinks twice as fast as the yellow
		/// one.
		/// </summary>
		public const float WARNING_LENGTH_RED			= 0.2f;

		// 立ち位置オブジェクトのタグ名
		public const string STANDING_POSITION_TAG_NAME	= "StandingPosition";
		// プレイヤードラッグ中のモーション
		public const string PLAYER_DRAGGING_MOTION		= "Wait0";
		
		// ダメージエフェクト用定数
		public const string DAMAGE_EFFECT_FIRE			= "DamageFire";
		/// <summary>
		/// These five names are the values of ATTR_TO_DAMAGE_EFFECT_NAME, one for each
		/// CharaAttribute except NONE.
		/// </summary>
		public const string DAMAGE_EFFECT_WATER			= "DamageWater";
		public const string DAMAGE_EFFECT_TREE			= "DamageTree";
		public const string DAMAGE_EFFECT_LITE			= "DamageLite";
		public const string DAMAGE_EFFECT_DARKNESS		= "DamageDarkness";

		// 状態エフェクト用定数
		public const string STATE_EFFECT_ATTACK_UP		= "AttackUp"; 
		public const string STATE_EFFECT_ATTACK_DOWN	= "AttackDown";
		public const string STATE_EFFECT_DEFENSE_UP		= "DefenseUp";
		public const string STATE_EFFECT_DEFENSE_DOWN	= "DefenseDown";
		public const string STATE_EFFECT_ATTACK_SPEED_UP	= "AttackSpeedUp";
		public const string STATE_EFFECT_ATTACK_SPEED_DOWN	= "AttackSpeedDown";
		public const string STATE_EFFECT_RANK_UP		= "CharacterRankUp";
		public const string STATE_EFFECT_COST_HALF		= "CostHalf";
		public const string STATE_EFFECT_COOPERATION_UP	= "CooperationUp";
		public const string STATE_EFFECT_COOPERATION_DOWN = "CooperationDown";
		public const string STATE_EFFECT_SPEED_DOWN		= "SpeedDown";
		public const string STATE_EFFECT_HP_UP			= "HpUp";
		public const string STATE_EFFECT_PVP_RANK_UP    = "FxPvpBattleStateCharacterRunkUp";

        // ダメージサイズタイプ
        public const string DAMAGE_EFFECT_LARGE_DAMAGE = "L";
		public const string DAMAGE_EFFECT_MIDDLE_DAMAGE = "M";
		public const string DAMAGE_EFFECT_SMALL_DAMAGE = "S";

		// Layer 定数
		public const string LAYER_NAME_UI				= "BattlePopup";
		/// <summary>
		/// These must match the layer names set up in the project exactly. A layer name that does
		/// not exist there resolves to no layer.
		/// </summary>
		public const string LAYER_NAME_FRONT_EFFECT		= "BattleFront";
		public const string LAYER_NAME_FIELD			= "BattleMiddle";
		public const string LAYER_NAME_BACK_EFFECT		= "BattleBehind";

		// エフェクトのインスタンス親要素となるBodyオブジェクト名
		public const string EFFECT_INSTANCE_PARENT_NAME = "Body";
		public const float SUB_SCREEN_CARD_EXP_ADD_TIME = 3.0f;// サブギルドバトル経験値を加算する時間
		public const float SUB_SCREEN_WAIT_EFFECT_TIME	= 1.0f;// 待機時間
		public const float PVP_RESHUFFLE_DELAY_TIME		= 3.0f;// PVPバトルの再シャッフル遅延
		public const float PVP_OPPONENT_DIALOG_DELAY	= 0.8f;// PVPバトルのセリフが吹き出す遅延
		public const int PVP_SPECIAL_SKILL_STRONG_ATTACK_ID = 4; // PVPバトルイマジナリーリバースでのスペシャル技ID
		public const float PVP_OPPONENT_ROTATE_INTERVAL = 0.5f;
		public const float PVP_ROTATE_LAST_ATTACK_TIME_DELAY = 1.0f;
		public const float PVP_RESULT_WAIT_TIME = 0.5f;
		public const float PVP_RESULT_TOTAL_DAMAGE_VIEW_TIME = 4.0f;
		public const int PVP_ALL_DEFEAT_POINT = 10;



		///	マスクフラグ	ここから	
		/// -------------------------------------------------------------------------------------------------------------

		public const uint MASK_UI_OFF							= 0;
		/// <summary>
		/// This is bit 0, and each UI flag after it takes the next bit. Flags therefore combine
		/// with | and are tested with &amp;; for example, MASK_UI_PAUSE_BUTTON |
		/// MASK_UI_STAND_PISITON_0 is 1 | 2 = 3.
		/// </summary>
		public const uint MASK_UI_PAUSE_BUTTON					= 1;
		/// <summary>
		/// The six stand-position bits, 1 to 6, line up with MAX_PLACE and the six entries of
		/// PLACE_LIST.
		/// </summary>
		public const uint MASK_UI_STAND_PISITON_0				= 1 << 1;
		public const uint MASK_UI_STAND_PISITON_1				= 1 << 2;
		public const uint MASK_UI_STAND_PISITON_2				= 1 << 3;
		public const uint MASK_UI_STAND_PISITON_3				= 1 << 4;
		public const uint MASK_UI_STAND_PISITON_4				= 1 << 5;
		public const uint MASK_UI_STAND_PISITON_5				= 1 << 6;
		/// <summary>
		/// The five character-panel bits, 7 to 11, line up with MAX_DECK_MEMBER.
		/// </summary>
		public const uint MASK_UI_CHARACTER_PANEL_0				= 1 << 7;
		public const uint MASK_UI_CHARACTER_PANEL_1				= 1 << 8;
		public const uint MASK_UI_CHARACTER_PANEL_2				= 1 << 9;
		public const uint MASK_UI_CHARACTER_PANEL_3				= 1 << 10;
		public const uint MASK_UI_CHARACTER_PANEL_4				= 1 << 11;
		public const uint MASK_UI_SUMMON_RANK_BUTTON			= 1 << 12;
		public const uint MASK_UI_SKILL_CHAIN_BUTTON			= 1 << 13;
		public const uint MASK_UI_SUPPOTER_ATTACK_BUTTON		= 1 << 14;
		/// <summary>
		/// Bit 15 is the highest UI bit in use, so a uint still has bits 16 to 31 free.
		/// </summary>
		public const uint MASK_UI_ROTATE						= 1 << 15;		// 回転

		/// <summary>
		/// This is a second mask space, separate from the UI flags, and it reuses the same bit
		/// positions: MASK_FUNCTION_CHARACTER_DIE and MASK_UI_PAUSE_BUTTON are both 1. Flags from
		/// the two sets must therefore be kept in separate uint values. Like MASK_UI_OFF, the _OFF
		/// value 0 has no bit, so (mask &amp; MASK_FUNCTION_OFF) is always 0; compare with == to
		/// test for it.
		/// </summary>
		public const uint MASK_FUNCTION_OFF						= 0;
		public const uint MASK_FUNCTION_CHARACTER_DIE			= 1;
		public const uint MASK_FUNCTION_PANEL_WITHDRAWAL		= 1 << 1;
		public const uint MASK_FUNCTION_ENEMY_GOAL				= 1 << 2;
		public const uint MASK_FUNCTION_ENEMY_JUMP				= 1 << 3;
		public const uint MASK_FUNCTION_ENEMY_SHUFFLE_ATTACK	= 1 << 4;
		public const uint MASK_FUNCTION_SPECIAL_ATTACK			= 1 << 5;
		public const uint MASK_FUNCTION_FRIEND_INVITE			= 1 << 6;
		public const uint MASK_FUNCTION_ENEMY_DIE				= 1 << 7;
		public const uint MASK_FUNCTION_SPEED_CHANGE			= 1 << 8;
		/// <summary>
		/// Bit 9 is the highest function bit in use.
		/// </summary>
		public const uint MASK_FUNCTION_SAVE_DATA				= 1 << 9;

		// エラーコード
		public const int ERROR_END_OF_EVENT = 1;

		//	確認メッセージ
		public const string MSG_GET_DIFFENS_POINT = "バトルに勝利したため下記ポイントを獲得しました。\r\n\r\n防衛ポイント　[FFFF00]{0}pt[-]";
		/// <summary>
		/// {0} and {1} are string.Format slots, and the [RRGGBB]…[-] pieces are NGUI label colour
		/// tags around them. Callers must pass one argument per slot; the next template takes two.
		/// </summary>
		public const string MSG_LOST_GRADE_POINT = "バトルに敗北したため下記ポイントを失いました。\r\n\r\n階級ポイント　[FF0000]{0}pt[-]";
		public const string MSG_LOST_DIFFENS_AND_GRADE_POINT = "バトルに敗北したため下記ポイントを失いました。\r\n\r\n防衛ポイント　[FF0000]{0}pt[-]\r\n階級ポイント　[FF0000]{1}pt[-]";
		/// <summary>
		/// {0} is the stone count, shown in red.
		/// </summary>
		public const string MSG_DO_YOU_BUY_STONE = "鬼呪石が不足しています。\r\n購入しますか？\r\n\r\n所持鬼呪石　[ff0000]{0}[-]個";
		
		//	イベント結果
		public const string TITLE_GET_EVENT_POINT = "イベントポイント結果";
		public const string TITLE_GET_EVENT_ENEMY = "エネミー討伐数結果";
		public const string TITLE_GET_EVENT_DISTANCE = "クリア距離結果";
		/// <summary>
		/// Each of these three templates takes two values: the amount gained this time and the
		/// running total or best.
		/// </summary>
		public const string MSG_GET_EVENT_POINT = "イベントポイントを獲得しました。\r\n\r\n獲得ポイント\r\n[FFFF00]{0}pt[-]\r\n\r\n総合ポイント\r\n[FFFF00]{1}pt[-]";
		public const string MSG_GET_EVENT_ENEMY = "エネミーを討伐しました。\r\n\r\n討伐数\r\n[FFFF00]{0}体[-]\r\n\r\n総合討伐数\r\n[FFFF00]{1}体[-]";
		public const string MSG_GET_EVENT_DISTANCE = "クエストをクリアしました。\r\n\r\nクリア距離\r\n[FFFF00]{0}m[-]\r\n\r\n自己ベストクリア距離\r\n[FFFF00]{1}m[-]";

		// エラー関係
		public const string TEXT_PVP_NOT_OPEN_ERROR_CAPTION = "大会開催期間外";
		/// <summary>
		/// The \r\n breaks are fixed inside the text, even mid-word, so changing the wording means
		/// placing them again by hand.
		/// </summary>
		public const string TEXT_PVP_NOT_OPEN_ERROR_MESSAGE = "大会開催期間外となりましたので、マイペー\r\nジに戻ります。";
		public const string TEXT_PVP_PARTY_NOT_ENOUGH_CAPTION = "部隊編成エラー";
		public const string TEXT_PVP_PARTY_NOT_ENOUGH_MESSAGE = "「日本帝鬼軍・特務演習」で対戦可能な部隊\r\nが準備されていません。\r\n「特務部隊編成」にて、５人編成の特務部隊\r\nを作成してください。";
		public const string TEXT_PVP_ADMIN_CLOSE_ERROR_CAPTION = "お知らせ";
		public const string TEXT_PVP_ADMIN_CLOSE_ERROR_MESSAGE = "現在、一時的にプレイできない状態となって\r\nおります。\r\n\r\n大変申し訳ございませんが、再開までしばら\r\nくお待ちください。\r\n\r\nＯＫボタンをタップすると、マイページに戻\r\nります。";
		public const string TEXT_PVP_OPPONENT_UPDATE_ERROR_CAPTION = "対戦相手情報更新";
		public const string TEXT_PVP_OPPONENT_UPDATE_ERROR_MESSAGE = "時間経過により対戦相手の情報が更新されま\r\nしたので、マイページに戻ります。";
		/// <summary>
		/// {0} takes the defeat count that must be reached within the time limit.
		/// </summary>
		public const string TEXT_PVP_WIN_CONDETIONS = "制限時間以内に撃破数を{0}達成せよ！";

		// DeviceTiming暗号化用鍵
		public const string KI = "<device-timing-key>";
		public const string IV = "<device-timing-iv>";

		// プレイレートのしきい値
		public const float SLOW_TIMESCALE   = 0.1f;			// 0.1倍以下でスロー判定
		public const float DEFAULT_TIMESCALE = 1.0f;		// 1.0倍
		public const float FAST_TIMESCALE   = 1.5f;			// 1.5倍
		public const float HIGH_TIMESCALE   = 2.0f;			// 2.0倍
		public const float ULTRA_HIGH_TIMESCALE = 5.0f;		// 5.0倍
		/// <summary>
		/// At 0.2 this is above the 0.1 SLOW_TIMESCALE threshold, so this rate is not judged as
		/// slow.
		/// </summary>
		public const float LAST_ENEMY_WIN_TIMESCALE = 0.2f; // 最後に残った敵の攻撃時の倍率

		// アイコン間の距離
		public const float ICON_BETWEEN_LENGTH = 0.035f;
		// スキル枠のTween時間
		public const float SKILL_FRAME_TWEEN_LENGTH = 1.0f;
		// ユニゾンチャージ時間
		public const float SKILL_UNISON_CHARGE_TIME = 0.3f;

		// 出陣フィールドにおけるプレイヤーの並び順。左から順で格納。
		public static readonly System.Int16[] PLACE_LIST = { 0, 1, 2, 3, 4, 5 };

		// 出陣フィールドにおけるプレイヤーの並び順の優先度。
		public static readonly System.Int16[] SORTIE_PRIORITY_LIST = { 3, 2, 4, 1, 5, 0 };
	
		// 属性ごとのダメージエフェクト名　ダメージポップアップで使用
		public static readonly Dictionary<int, string> ATTR_TO_DAMAGE_EFFECT_NAME = new Dictionary<int, string>() {
		{ (int)CharaAttribute.FIRE, DAMAGE_EFFECT_FIRE }, 
		{ (int)CharaAttribute.WATER, DAMAGE_EFFECT_WATER }, 
		{ (int)CharaAttribute.TREE, DAMAGE_EFFECT_TREE }, 
		{ (int)CharaAttribute.LITE, DAMAGE_EFFECT_LITE },
		{ (int)CharaAttribute.DARKNESS, DAMAGE_EFFECT_DARKNESS }};

		// 属性相性表	[属性][関係する属性]
		public static readonly int[,] ATTR_BUFF_TBL = new int[,] { 
		{ 1, 2 },			/* 炎 */
		{ 2, 0 }, 			/* 水 */
		{ 0, 1 }, 			/* 木 */
		{ 4, -1 },			/* 光 */
		{ 3, -1 } };		/* 闇 */
		
		// 編成キャラ属性
		public enum CharaAttribute
		{
			/// <summary>
			/// FIRE through DARKNESS take values 0 to 4 in order, and NONE is 5. ATTR_BUFF_TBL is
			/// indexed by these values and also stores them: the FIRE row {1, 2} names WATER and
			/// TREE, LITE and DARKNESS point at each other (4 and 3), and -1 fills the unused
			/// second slot.
			/// </summary>
			FIRE,				// 炎
			WATER,				// 水
			TREE,				// 木
			LITE,				// 光
			DARKNESS,			// 闇
			/// <summary>
			/// NONE has no key in ATTR_TO_DAMAGE_EFFECT_NAME and no row in ATTR_BUFF_TBL, whose
			/// rows are 0 to 4. Indexing either one with NONE fails, so that case must be handled
			/// before the lookup.
			/// </summary>
			NONE,				// 無し
		}
		
		// 編成キャラ種族
		public enum CharaRace
		{
			/// <summary>
			/// The list starts at an explicit 0, and JOHN, HUMAN and DEMON follow as 1, 2 and 3.
			/// Inserting a member shifts every value after it.
			/// </summary>
			VAMPIRE = 0,		// ヴァンパイア
			JOHN,				// ジョンドゥ
			HUMAN,				// 人間
			DEMON,				// 化身
		}

		// 気絶時間
		public static readonly int STUN_TIME = int.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("STUN_TIME").mbsp_value);
		// 有利属性ボーナス
		public static readonly float ATTR_BONUS_STRONG = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("ATTR_BONUS_STRONG").mbsp_value) / 100;
		// 不利属性ボーナス
		public static readonly float ATTR_BONUS_WEAK = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("ATTR_BONUS_WEAK").mbsp_value) / 100;
		// にべの銀版使用時のアップ率
		public static readonly float TABLET_ITEM_BONUS = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("TABLET_ITEM_BONUS").mbsp_value) / 100;

		// ゲージ上限			
		public static readonly int MOVE_POINT_MAX = int.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("MOVE_POINT_MAX").mbsp_value);
		// チェイン攻撃率
		public static readonly float CHAIN_ATTACK_RATE = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("CHAIN_ATTACK_RATE").mbsp_value) / 100;
		// チェイン持続率
		public static readonly float CHAIN_ATTACK_BREAK_RATE = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("CHAIN_ATTACK_BREAK_RATE").mbsp_value) / 100;
		// 出陣タイミングの猶予時間の短さ
		public static readonly float SORTIE_REMAIN_TIME_SHORT = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("SORTIE_REMAIN_TIME_SHORT").mbsp_value);
		// 出陣タイミングの猶予時間の長さ
		public static readonly float SORTIE_REMAIN_TIME_LONG = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("SORTIE_REMAIN_TIME_LONG").mbsp_value);
		// 警告告知を行う距離
		public static readonly int WARNING_LENGTH = int.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("WARNING_LENGTH").mbsp_value);					
		// 最大ユニゾンポイント
		public static readonly int MAX_UNISON_POINT = int.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("MAX_UNISON_POINT").mbsp_value);

		// スペシャルスキルを発動してから_秒は移動面ゲージを貯められない
		public static readonly int SPECIAL_ATTACK_MOVEPOINT_DECREASE_TIME = int.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("SPECIAL_ATTACK_MOVEPOINT_DECREASE_TIME").mbsp_value);
		// 前衛以上の攻撃で必殺発動する倍率
		public static readonly float SPECIAL_ATTACK_RATE = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("SPECIAL_ATTACK_RATE").mbsp_value) / 100;
		// 必殺技で回復する割合。人間の場合
		public static readonly float HEAL_POINT = float.Parse(MasterData.Get<Data.Gen.MstBattleSettingParams>("HEAL_POINT").mbsp_value) / 100;

		// PVP用パラメータ
		public static readonly int PVP_OPEN_FLG = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_OPEN_FLG").mpsp_value);
		// バトルで使用するAP
		public static readonly int PVP_USE_AP = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_USE_AP").mpsp_value);
		// バトル終了アラート表示開始時刻（秒）
		public static readonly float PVP_BATTLE_ALERT_TIME = float.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_ALERT_START_TIME").mpsp_value);
		// 討伐ボーダー判定の最大数
		public static readonly int PVP_BATTLE_BORDER_MAX_DEFEAT_COUNT = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_BORDER_MAX_DEFEAT_COUNT").mpsp_value);
		// 勝利条件　撃破数
		public static readonly int PVP_BATTLE_WIN_DEFEAT_COUNT = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_WIN_DEFEAT_COUNT").mpsp_value);
		// 出陣猶予時間（秒）
		public static readonly float PVP_BATTLE_SORTIE_REMAIN_TIME = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_SORTIE_REMAIN_TIME").mpsp_value) / 1000f;
		// ユニゾンボーナス
		public static readonly int PVP_BATTLE_UNISON_BONUS = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_UNISON_BONUS").mpsp_value);
		// 挟み撃ち付与%(対象で ( 攻撃力 ＋ 相手の防御力 ) × ％[ ディフェンス参照の計算式] のダメージ )
		public static readonly float PVP_UNISON_ATTACK_RATE =  int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_UNISON_ATTACK_POINT").mpsp_value) / 100f;
		// バトル時間による強化が発生するスピード
		public static readonly int PVP_BATTLE_STRENGTHEN_SPEED = int.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_STRENGTHEN_SPEED").mpsp_value);
		// 必殺スキルを使用した際のHP回復値（キャラクタータイプにより設定値変わる）
		public static readonly float PVP_BATTLE_HEAL_POINT =  float.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_HEAL_POINT").mpsp_value) / 100f;
		// 先攻攻撃の成功時間（秒）
		public static readonly float PVP_BATTLE_FIRSTATTACK_RANGE = float.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_FIRSTATTACK_RANGE").mpsp_value) / 1000f; 

		// 人間の場合の毒耐性（毒系のスキルを使用したときに、何％軽減されるか）
		public static readonly float PVP_BATTLE_HUMAN_POISON_RATE = float.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_POISON_RESISTANCE_VALUE_HUMAN").mpsp_value) / 100;
		// ヴァンパイアの場合の毒耐性（毒系のスキルを使用したときに、何％軽減されるか）
		public static readonly float PVP_BATTLE_VAMPIRE_POISON_RATE = float.Parse(MasterData.Get<Data.Gen.MstPvPSettingParam>("PVP_BATTLE_POISON_RESISTANCE_VALUE_VAMPIRE").mpsp_value) / 100;

		// リーダースキル発動条件
		public enum LeaderSkillCond
		{
			/// <summary>
			/// The members take values from 0 upward in declaration order. Reordering them changes
			/// the integer each condition stands for.
			/// </summary>
			LOW_HP,			// 編成キャラが残り4人以下でHP上昇
			ATTRIBUTE_ALL,	// 編成全員が異なる属性のみで攻撃力・防御力上昇
			ATTRIBUTE_3,	// 編成に3人以上同属性がいない場合、攻撃力・防御力上昇
			RACE_SAME,		// 編成全員が同種族で攻撃力・防御力上昇
			CHARA_ALL,		// いつでも攻撃力・防御力上昇
			RACE_VAMPIRE,	// 編成から見てヴァンパイアが前衛にいる間、攻撃力上昇
			TYPE_FRONT,		// 編成から見て前衛にいる間、攻撃力・防御力上昇
			TYPE_SIDE,		// 編成から見て側面にいる間、攻撃力・防御力上昇
			TYPE_BEHIND,	// 背面が最前列の間、攻撃力・防御力上昇
			ATTR_FIRE,		// 「炎」の編成キャラが前衛にいる場合のみ発動。攻撃力UP
			ATTR_WATER,		// 「水」の編成キャラが前衛にいる場合のみ発動。攻撃力UP
			ATTR_TREE,		// 「木」の編成キャラが前衛にいる場合のみ発動。攻撃力UP
			ATTR_DARK,		// 「闇」の編成キャラが前衛にいる場合のみ発動。攻撃力UP
		}

		// リーダースキル発動効果
		public enum LeaderSkillEffect
		{
			/// <summary>
			/// The values here also follow declaration order from 0, and they are independent of
			/// LeaderSkillCond.
			/// </summary>
			HP_UP,			// 編成キャラHP上昇
			ATTACK_UP,		// 編成キャラ攻撃力上昇
			DEFFENSE_UP,	// 編成キャラ防御力上昇
			RECOVER_UP,		// 必殺技で回復するHP上昇
			UNISON_UP,		// ユニゾンポイント発生量上昇
			AGILITY_UP,		// 味方攻撃時のCHAIN維持率上昇
			ENEMY_MOVE_DECRESE, // エネミーが移動するスピードを減少。get_item_id_3に割合を設定
			EXP_UP,			// 獲得経験値アップ
			GOLD_UP,		// 獲得所持金アップ
			VITALITY_UP,	// 味方攻撃時のSUMMON_POINT獲得量アップ。
			SORTIE_COST_DOWN, // 出陣コストが減少
			RESIST_UP,		// 状態異常耐性の値が上昇
			BREAK_RATE_UP,	// 気絶時間が成功した時に、気絶時間が長くなる
		}

		// スペシャルスキル発動効果
		// 効果数値はすべてmbe_get_item_count_3に設定
		public enum SpecialSkillEffect
		{
			/// <summary>
			/// Per the note above, this enum only chooses which effect applies; the amount comes
			/// from a single data field.
			/// </summary>
			MOVE_CHARGE_SPEED_DOWN,	// 移動ゲージ減少（エネミー移動を早くする）
			UNISON_UP,				// ユニゾンポイント発生量上昇
			SORTIE_COST_DOWN,		// 出陣コストが減少
			RECOVER,				// キャラHP回復
			DAMAGE,					// 敵とそのフィールドに存在する全員にダメージ
			SHUFFLE,				// 出陣面前衛以外を移動
			ROW_REPLACE,			// 出陣面前衛以外を移動
			CONFUSION,				// 混乱状態にする
			POISON,					// 毒状態にする
			BLIND,					// 盲目状態にする
			UNISON_DOWN,			// ユニゾンポイント減少
		}

		// スペシャル技種類（重複可能かどうか）
		public enum SpeciallSkillType
		{
			/// <summary>
			/// These take the values OVERLAP 0, NOT_OVERLAP 1 and ABNORMAL_STATE 2.
			/// </summary>
			OVERLAP,					// 重複最優先（新しい技で上書き）重ね掛け不可
			NOT_OVERLAP,				// 優先無し（重ね掛け可能）
			ABNORMAL_STATE,				// 状態異常（必殺技のハーフ）
		}
	}
}
