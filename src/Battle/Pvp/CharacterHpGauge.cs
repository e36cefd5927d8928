/*
 * Drives one character's HP gauge in the PVP battle HUD. Initialize ties the widget to a party
 * slot and colors it by attribute, then Update polls that character every frame: it fades the
 * widget in or out, copies HP into the bar, swaps the bar sprite while poisoned, and fires frame
 * animation triggers when the strength level reaches or leaves 5. Awake must run before
 * Initialize, because Initialize calls UpdateDepth, which reads the sprites and depths that Awake
 * caches. OnClick passes a tap to the shared static OnClickHpGauge handler only when the battle
 * state lets the character act; otherwise the player's own characters get a buzzer sound.
 */
using UnityEngine;

namespace Battle.Pvp
{
    /// <summary>
    /// キャラクターゲージクラス.
    /// </summary>
    public class CharacterHpGauge : MonoBehaviour
    {
        protected const string BG_BASE_NAME = "pvp_bf_battle_button_{0}";

        protected const string BG_ON_FRAME_NAME = "pvp_bf_battle_button_{0}_frame_skill";

        protected const string HP_GAUGE_PLAYER_NAME = "pvp_bf_battle_gauge_hp_bar";

        protected const string HP_GAUGE_OPPONENT_NAME = "pvp_bf_battle_gauge_hp_bar_red";

		protected const string HP_GAUGE_POISON_NAME = "pvp_bf_battle_gauge_poisonhp_bar";

        [SerializeField] public UnityEngine.Animator FrameAnimator;

        [SerializeField] public UISprite BgBase;

        [SerializeField] public UISprite BgOn;

        [SerializeField] public Gauge Gauge;

        [SerializeField] public Gauge StrLevelGauge;

        protected int mLocalId;

        protected Party mParty;

        protected UISprite mRootSprite;

        protected float mToAlpha;

        protected int[] mOriginalDepthValues;

        protected UISprite[] mSprites;

        protected string mHpGaugeSpriteName;

		protected bool mIsFullStr;

        /// <summary>
        /// 属性名の配列.
        /// </summary>
        protected readonly string[] ATTR_NAME = new string[]
        {
            "red",
            "blue",
            "green",
            "yellow",
            "violet",
        };

        /// <summary>
        /// Static, so one handler serves every gauge instance; OnClick passes it the tapped
        /// character.
        /// </summary>
        public static System.Action<CharacterAbstract> OnClickHpGauge { get; set; }

        public void Awake()
        {
            // GetComponentsInChildren also returns a UISprite on this GameObject itself, and only
            // sprites active at Awake time are captured; their current depths become the baseline
            // for UpdateDepth.
            var sprites = mSprites = gameObject.GetComponentsInChildren<UISprite>();
            var count = sprites.Length;
            var originalDepthValues = new int[count];
            for (var i = 0; i < count; ++i)
            {
                originalDepthValues[i] = sprites[i].depth;
            }
            mOriginalDepthValues = originalDepthValues;
        }

        public void Initialize(Const.CharaAttribute attribute, int localId, Party party, bool isPlayer)
        {
            mParty = party;
            mLocalId = localId;

            // The enum value indexes ATTR_NAME, so attribute 1 gives "pvp_bf_battle_button_blue";
            // a value of 5 or more would throw IndexOutOfRangeException.
            BgBase.spriteName = string.Format(BG_BASE_NAME, ATTR_NAME[(int)attribute]);
            BgOn.spriteName = string.Format(BG_ON_FRAME_NAME, ATTR_NAME[(int)attribute]);
            // Remembered so Update can put the team-colored bar back after poison ends.
            mHpGaugeSpriteName = isPlayer ? HP_GAUGE_PLAYER_NAME : HP_GAUGE_OPPONENT_NAME;

            StrLevelGauge.Max = 5;

            // ルートAlphaを初期化しています.
            mRootSprite = GetComponent<UISprite>();
            // Starting fully transparent with mToAlpha at 0 lets Update fade the gauge in once the
            // character is alive.
            SetAlpha(0);
            mToAlpha = 0;
            UpdateDepth(200);
        }

        /// <summary>
        /// 子供の Depth を更新します.
        /// </summary>
        /// <param name="baseDepth"></param>
        public void UpdateDepth(int baseDepth)
        {
            var sprites = mSprites;
            var count = sprites.Length;
            var originalDepthValues = mOriginalDepthValues;
            for (var i = 0; i < count; ++i)
            {
                var sprite = sprites[i];
                // Offsets are added to the cached originals, so repeated calls replace rather than
                // accumulate: a child at depth 3 becomes 203 after UpdateDepth(200) and 53 after a
                // later UpdateDepth(50).
                sprite.depth = originalDepthValues[i] + baseDepth;
            }
        }

        protected void Update()
        {
			var context = BattlePvpScene.Instance;
			var controller = context.Controller;
			if (null != controller)
			{
                if (null != mParty)
                {
                    // mLocalId indexes the party's character list, so it must be a valid slot in
                    // that list.
                    var character = mParty.CharacterList[mLocalId];
					if (null != character)
					{
                        // HPがあるならゲージを表示し、0になったら非表示にしています.
                        if (mToAlpha != 1.0f && character.IsAlive && 1.0f > GetAlpha())
                        {
                            // mToAlpha records the fade already started, so each 0.5 second tween
                            // begins once per change instead of restarting every frame; the
                            // GetAlpha check also skips a fade-in when the widget is already
                            // opaque.
                            TweenAlpha.Begin(gameObject, 0.5f, 1.0f);
                            mToAlpha = 1.0f;
                        }
                        else if (mToAlpha != 0.0f && !character.IsAlive && 0 < GetAlpha())
                        {
                            TweenAlpha.Begin(gameObject, 0.5f, 0.0f);
                            mToAlpha = 0;
                        }

						// ゲージに現在値を設定しています.
						var currentValue = character.Hp;

						// ゲージの最大値を設定しています.
						var maxValue = (int)character.MaxHp;

						Gauge.Current = currentValue;
						Gauge.Max = maxValue;

						// 毒状態かどうか
						if (character.IsPoison)
						{
							// Comparing first avoids reassigning the sprite name every frame while
							// the state is unchanged.
							if (Gauge.BarSprite.spriteName != HP_GAUGE_POISON_NAME)
							{
								Gauge.BarSprite.spriteName = HP_GAUGE_POISON_NAME;
							}
						}
						else if (Gauge.BarSprite.spriteName != mHpGaugeSpriteName)
						{
                            Gauge.BarSprite.spriteName = mHpGaugeSpriteName;
						}

                        StrLevelGauge.Current = character.StrengthLevel;

						// mIsFullStr makes each trigger fire once per crossing: reaching level 5
						// sets "Lighting" and the flag, and dropping below 5 later sets
						// "Extinction" and clears it.
						if (5 == character.StrengthLevel && !mIsFullStr)
						{
                            FrameAnimator.SetTrigger("Lighting");
							mIsFullStr = true;
						}
						else if (5 > character.StrengthLevel && mIsFullStr)
						{
                            FrameAnimator.SetTrigger("Extinction");
							mIsFullStr = false;
						}
					}
                }
			}
        }

        protected float GetAlpha()
        {
            // This is the value the fade checks in Update compare against.
            return mRootSprite.color.a;
        }

        protected void SetAlpha(float alpha)
        {
            var bufferColor = mRootSprite.color;
            bufferColor.a = alpha;
            mRootSprite.color = bufferColor;
        }

        public void OnClick()
        {
            var context = BattlePvpScene.Instance;
			var controller = context.Controller;

			var party = mParty;
			var character = party.CharacterList[mLocalId];

			// A tap counts only while the game is running and the character belongs to the player,
			// is alive, has strength level 5 and no attack lock, input and character actions are
			// accepted, and the party is neither rotating nor shuffling.
			if (PvpController.GameStatus.ON_GAME == controller.Status && 5 == character.StrengthLevel && character.IsPlayer && controller.IsAcceptUserInput && controller.IsAcceptCharacterAction && !party.IsRotating && !party.IsShuffling && !character.IsLockAttack && character.IsAlive)
            {
				if (null != OnClickHpGauge)
				{
					OnClickHpGauge(character);
				}
            }
            else
            {
				// Rejected taps on opponent gauges stay silent; only the player's own characters
				// get the buzzer.
				if (character.IsPlayer)
				{
					// ブー音
					SoundManager.Play(SoundID.SE_0007, false, 2);
				}
            }
        }
    }
}
