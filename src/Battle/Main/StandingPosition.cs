/*
 * Represents one drop slot on the battle preparation field. It takes a dragged character panel,
 * spawns that character's prefab under OriginObject and keeps the spawned PlayerObject. The slot's
 * id comes from the first character of its GameObject name. Each frame, Update eases the slot
 * sprite toward TargetAlpha and drives two NGUI alpha tweens. One tween hides the slot during a
 * drag. The other lights MatchEffect when the placed or dragged character's MatchPosition entry
 * for this id is 1. The drag callbacks record the hovered slot in the scene's DraggingHitCircleId.
 */
using System;
using UnityEngine;
using UniRx;

namespace Battle.Main {
    public class StandingPosition : MonoBehaviour {
        [SerializeField]
            public GameObject   OriginObject;
        [SerializeField]
            public GameObject   MatchEffect;
        
        /// <summary>
        /// Parsed from the name's first character, so a name that does not start with a digit makes
        /// int.Parse throw in Awake.
        /// </summary>
        protected int           mId;
        /// <summary>
        /// The character standing here, or null when empty; Update chooses between its placed and
        /// empty behaviour by this field.
        /// </summary>
        protected PlayerObject  mCharacterObject;
        /// <summary>
        /// Alpha that Update eases mSprite's colour toward, at 12 per second.
        /// </summary>
        protected float         mTargetAlpha;
        protected UISprite      mSprite;
        protected UISprite      matchEffectSprite;
        protected UISprite      mCanSortieSprite;
        /// <summary>
        /// Last match-glow tween; Update reads its style to tell whether the PingPong pulse is
        /// already running.
        /// </summary>
        protected TweenAlpha    mMatchTweenAlpha;
        protected TweenAlpha    mSortieTweenAlpha;

        // ~ Properties  ~  ~  ~  ~  ~  ~

        public int Id {
            get { return mId; }
        }

        /// <summary>
        /// Called after a dropped character has been spawned here, with the panel that was dropped.
        /// </summary>
        protected Action<CharacterInfoPanel> mOnDropDelegate;

        public float TargetAlpha {
            set { mTargetAlpha = value; }
        }

        public Action<CharacterInfoPanel> OnDrop {
            get { return mOnDropDelegate; }
            set { mOnDropDelegate = value;}
        }

        // 戦闘準備画面にあるポジション
        public void Awake() {
            mSprite = transform.GetComponent<UISprite>();
            mId = int.Parse(name.Substring(0, 1));

            var collider = this.GetComponent<Collider>();
            // The collider starts off, so drag and drop events do not reach this slot until other
            // code enables it.
            collider.enabled = false;
            matchEffectSprite = MatchEffect.GetComponent<UISprite>();
        }

        public void OnDropedPanelItem(CharacterInfoPanel infoPanel) {
            BattleMainScene main = BattleMainScene.Instance;

            // fromId indexes the scene's PlayerStatusList; toId is this slot's id.
            int fromId = infoPanel.PlayerListId;
            int toId = mId;

            // キャラクターをポジションに登場させる
            var status = BattleMainScene.Instance.PlayerStatusList[fromId];
            // The spawned object is also stored in mCharacterObject, which switches Update to its
            // occupied-slot behaviour.
            var newPlayer = NGUITools.AddChild(OriginObject, status.SDCharPrefab);
            var chara = mCharacterObject = newPlayer.AddComponent<PlayerObject>();
            newPlayer.transform.localPosition = Vector3.zero;
            // Puts the whole new hierarchy on the BattleMiddle layer so it renders with the battle
            // field.
            NGUITools.SetChildLayer(newPlayer.transform, LayerMask.NameToLayer("BattleMiddle"));

            AnimationEventDispather dispather = newPlayer.GetComponent<AnimationEventDispather>();
            if( null != dispather ) {
                dispather.SetCallback(main.gameObject, main.PlayerAnimationEvent);
            }

            chara.StartListening(fromId, 0, toId, chara);

            // Runs after the character exists, so the handler already sees the new object.
            if(mOnDropDelegate != null) {
                mOnDropDelegate(infoPanel);
            }
        }

        /// <summary>
        /// Spawns a supporter the same way, but the supporter is not kept in mCharacterObject, so
        /// Update still treats the slot as empty.
        /// </summary>
        public void AppearSupportCharacter(int positionId, SupporterStatus supporterInfo) {
            BattleMainScene main = BattleMainScene.Instance;
            var status = supporterInfo;
            var newPlayer = NGUITools.AddChild(OriginObject, status.SDCharPrefab);
            newPlayer.transform.localPosition = Vector3.zero;
            NGUITools.SetChildLayer(newPlayer.transform, LayerMask.NameToLayer("BattleMiddle"));

            AnimationEventDispather dispather = newPlayer.GetComponent<AnimationEventDispather>();
            if( null != dispather ) {
                dispather.SetCallback(main.gameObject, main.PlayerAnimationEvent);
            }
            SuppoterObject chara = newPlayer.AddComponent<SuppoterObject>();
            chara.StartListening(0, positionId , chara);
        }

        /// <summary> ドラッグ中のキャラクターパネルがこのポジションに重なった </summary>
        public void OnDragOver(GameObject dragged) {
            BattleMainScene main = BattleMainScene.Instance;
            if(main.IsDraggingCharacter) {
                // Ignored unless a character drag is running, so other drags leave the hit id
                // alone.
                main.DraggingHitCircleId = mId;
            }
        }

        /// <summary> ドラッグ中のキャラクターパネルがこのポジションから外れた </summary>
        public void OnDragOut(GameObject dragged) {
            BattleMainScene main = BattleMainScene.Instance;
            // Only this position's own hit is cleared, in case the finger already entered the next
            // one.
            if(main.DraggingHitCircleId == mId) {
                // -1 marks that no slot is under the drag.
                main.DraggingHitCircleId = -1;
            }
        }

        /// <summary> 編成として配置されていたキャラクターが撤退したときのリアクション </summary>
        public void OnWithdrawal(CharacterInfoPanel infoPanel) {
            // Destroys the placed character's whole GameObject and empties the slot; it does
            // nothing when the slot is already empty.
            if(mCharacterObject != null) {
                Destroy(mCharacterObject.gameObject);
                mCharacterObject = null;
            }
        }

        /// <summary> スワップに伴ってポジションの持つオブジェクトを書き換える </summary>
        public void RenewCharacterObject(PlayerObject obj) {
            if(obj == null) {
                mCharacterObject = null;
            } else {
                mCharacterObject = obj;
            }
        }

        // ~ Function's ~  ~  ~  ~  ~  ~

        public void Update() {
            BattleMainScene main = BattleMainScene.Instance;
            Color c = mSprite.color;

            if(c.a < mTargetAlpha) {
                // Example: deltaTime 0.0167 moves alpha about 0.2 per frame, so going from 0 to 1
                // takes about 5 frames; overshoot is clamped to the target.
                c.a += 12 * Time.deltaTime;
                if(mTargetAlpha <= c.a) {
                    c.a= mTargetAlpha;
                }
            } else if(mTargetAlpha < c.a) {
                c.a -= 12 * Time.deltaTime;
                if(c.a <= mTargetAlpha) {
                    c.a= mTargetAlpha;
                }
            }
            mSprite.color = c;

            // While an enemy jumps, the field moves in reverse or the game is not ON_GAME, the
            // glow fades out and the slot sprite is hidden during a drag.
            if( main.IsJumpingEnemy || main.IsMovingReverse || main.GameStatus != BattleMainScene.GameState.ON_GAME) {
                mMatchTweenAlpha = TweenAlpha.Begin(MatchEffect.gameObject, 0.2f, 0.0f);
                mMatchTweenAlpha.style = UITweener.Style.Once;

                if(main.IsDraggingCharacter && mSprite.alpha != 0.0f) {
                    mSortieTweenAlpha = TweenAlpha.Begin(mSprite.gameObject, 0.1f, 0.0f);
                    mSortieTweenAlpha.style = UITweener.Style.Once;
                }

            }
            else if(null != mCharacterObject) {
                var targetPlayer = mCharacterObject;

                // A placed slot hides during any drag and shows again once the drag ends, each
                // over 0.1 seconds.
                if(main.IsDraggingCharacter && mSprite.alpha != 0.0f) {
                    mSortieTweenAlpha = TweenAlpha.Begin(mSprite.gameObject, 0.1f, 0.0f);
                    mSortieTweenAlpha.style = UITweener.Style.Once;
                }
                else if(!main.IsDraggingCharacter && mSprite.alpha != 1.0f) {
                    mSortieTweenAlpha = TweenAlpha.Begin(mSprite.gameObject, 0.1f, 1.0f);
                    mSortieTweenAlpha.style = UITweener.Style.Once;
                }

                // マッチしていたら灯を出す
                if(targetPlayer.PlayerStatus != null) {
                    if(targetPlayer.PlayerStatus.MatchPosition[Id] == 1) {
                        // The fade-in is started only when the glow is not already full, so it is
                        // not restarted on every frame.
                        if(matchEffectSprite.alpha != 1.0f)
                        {
                            mMatchTweenAlpha = TweenAlpha.Begin(MatchEffect.gameObject, 0.2f, 1.0f);
                            mMatchTweenAlpha.style = UITweener.Style.Once;
                        }
                    } else {
                        mMatchTweenAlpha = TweenAlpha.Begin(MatchEffect.gameObject, 0.2f, 0.0f);
                        mMatchTweenAlpha.style = UITweener.Style.Once;
                    }
                }
            }
            else {
                if( main.IsDraggingCharacter) {
                    // Uses the dragged character's own MatchPosition, so only empty slots that
                    // match pulse during a drag.
                    var player = main.PlayerStatusList[main.DraggingCharacterId];
                    if(player.MatchPosition[Id] == 1) {
                        // The style check keeps the 0.4-second pulse from being restarted on every
                        // frame.
                        if (mMatchTweenAlpha.style != UITweener.Style.PingPong) {
                            mMatchTweenAlpha = TweenAlpha.Begin(MatchEffect.gameObject, 0.4f, 1.0f);
                            mMatchTweenAlpha.style = UITweener.Style.PingPong;
                        }
                    }
                    else {
                        mMatchTweenAlpha = TweenAlpha.Begin(MatchEffect.gameObject, 0.4f, 0.0f);
                        mMatchTweenAlpha.style = UITweener.Style.Once;
                    }
                }else {
                    mMatchTweenAlpha = TweenAlpha.Begin(MatchEffect.gameObject, 0.2f, 0.0f);
                    mMatchTweenAlpha.style = UITweener.Style.Once;
                }

                // An empty slot is always brought to full alpha, even during a drag.
                if(mSprite.alpha != 1.0f) {
                    mSortieTweenAlpha = TweenAlpha.Begin(mSprite.gameObject, 0.1f, 1.0f);
                    mSortieTweenAlpha.style = UITweener.Style.Once;
                }
            }
        }
    }
};
