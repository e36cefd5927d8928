/*
 * Shows the enemy now on the field in a panel, with its name, face icon and HP gauge, and tints
 * the gauge for poison. The whole panel fades in or out as the enemy appears or leaves.
 * StartListening hands BattleMainListener a callback that receives the battle scene. On each call,
 * the callback compares the field enemy with the one it saw on the previous call and reloads the
 * panel when they differ. It then advances any running fade and refreshes the HP and the tint.
 * Awake must run before the first call, because it fetches the texture whose alpha holds the fade
 * level.
 */
using System;
using UniRx;
using UnityEngine;
using Battle;

using Debug = UnityEngine.Debug;

namespace Battle.Main {
    public class EnemyInfoPanel :  BattleMainListener {
        // ~ Member's ~  ~  ~  ~  ~  ~
        #region Member's

        [SerializeField]
            public Gauge    HpGauge;            // 体力ゲージ
        [SerializeField]
            public UILabel  NameLabel;          // 名前ラベル
        [SerializeField]
            public UITexture    Icon;           // アイコン

        /// <summary>
        /// UITexture on this same object; only its alpha is used, as the fade level of the whole
        /// panel.
        /// </summary>
        protected UITexture mTexture;
        /// <summary>
        /// At most one fade flag is set at a time: each branch that raises one clears the other,
        /// and each flag clears itself when alpha reaches its bound.
        /// </summary>
        protected bool      mDoFadeIn;
        protected bool      mDoFadeOut;
        #endregion

        #region Disposable

        protected CompositeDisposable mEventResources = new CompositeDisposable();

        #endregion

        // ~ Const's ~  ~  ~  ~  ~  ~
        #region Const's

        /// <summary> 体力ゲージの色[通常] </summary>
        protected readonly Color NORMAL_COLOR = new Color(1, 0.25f, 0.25f, 1);
        /// <summary> 体力ゲージの色[毒] </summary>
        protected readonly Color POISON_COLOR = new Color(0.658f, 0.298f, 1, 1);

        #endregion

        public void Awake() {
            NameLabel.text = string.Empty;
            // Starting at alpha 0 means the first enemy to appear triggers a fade-in.
            HpGauge.BarSprite.color = NORMAL_COLOR;

            mTexture = transform.GetComponent<UITexture>();
            Color c = mTexture.color;
            c.a = 0.0f;
            mTexture.color = c;
        }

        // ~ Unit's listener ~
        public IDisposable StartListening() {
            // Captured by the closure, so each StartListening call tracks its own previous enemy;
            // starting at null means an enemy already on the field is loaded on the first call.
            EnemyStatus prevEnemy = null;
            return StartListening((main) => {
                EnemyStatus enemy = main.FieldEnemy;
                if( prevEnemy != enemy ) {
                    // 敵が変わった
                    if(enemy != null) {
                        Color c = mTexture.color;
                        // A fade-in starts only when the panel is not fully shown, so a switch
                        // from one enemy straight to another at alpha 1 swaps the contents without
                        // fading.
                        if(c.a < 1) {
                            mDoFadeIn = true;
                            mDoFadeOut = false;
                        }
                        NameLabel.text = enemy.Name;
                        HpGauge.Current = enemy.Hp;
                        HpGauge.Max = (int)enemy.MaxHp;
                        Icon.mainTexture = enemy.FaceIcon;

                        if( HpGauge.BarSprite.color != NORMAL_COLOR && !enemy.IsPoison ) {
                            HpGauge.BarSprite.color = NORMAL_COLOR;
                        } else if( HpGauge.BarSprite.color != POISON_COLOR && enemy.IsPoison ) {
                            HpGauge.BarSprite.color = POISON_COLOR;
                        }

                    } else {
                        // nullになった場合
                        Color c = mTexture.color;
                        // A fade-out starts only when something is visible, so a null enemy at
                        // alpha 0 leaves both flags unchanged.
                        if(0 < c.a) {
                            mDoFadeIn = false;
                            mDoFadeOut = true;
                        }
                    }
                }
                if( mDoFadeIn ) {
                    Color c = mTexture.color;
                    // Alpha moves by 4 per second of deltaTime: at 60 fps, deltaTime is about
                    // 0.0167, so alpha rises about 0.067 per call and reaches 1 after 15 calls,
                    // where it is clamped.
                    c.a += 4.0f * Time.deltaTime;
                    if(1 <= c.a) {
                        c.a = 1.0f;
                        mDoFadeIn = false;
                    }
                    mTexture.color = c;
                }
                if( mDoFadeOut ) {
                    Color c = mTexture.color;
                    c.a -= 4.0f * Time.deltaTime;
                    if(c.a <= 0) {
                        c.a= 0.0f;
                        mDoFadeOut = false;
                    }
                    mTexture.color = c;
                }
                // Tint and HP are refreshed on every call, not only when the enemy changes, so
                // poison and damage during a fight appear at once.
                if( enemy != null ) {
                    if( HpGauge.BarSprite.color != NORMAL_COLOR && !enemy.IsPoison ) {
                        HpGauge.BarSprite.color = NORMAL_COLOR;
                    } else if( HpGauge.BarSprite.color != POISON_COLOR && enemy.IsPoison ) {
                        HpGauge.BarSprite.color = POISON_COLOR;
                    }
                    HpGauge.Current = enemy.Hp;
                }
                // Reads FieldEnemy again for the next comparison rather than reusing the local.
                prevEnemy = main.FieldEnemy;
            }).AddTo(mEventResources);
        }
        public void OnDestroy() {
            mEventResources.Dispose();
            mEventResources.Clear();
        }
    }
};
