/*
 * Places an enemy's marker on the header's progress track by mapping a position on the way onto
 * the x span between the scene objects named StartPosition and EndPosition. StartListening reads
 * IsBoss and EnemyId to pick the sprite, depth and starting spot, then subscribes to every frame.
 * The marker flagged IsFirstEnemy follows the field enemy: it tweens forward when the enemy's
 * status turns 7 and snaps to the scene's current position in the other listed cases. Every other
 * marker is placed from its own entry in EnemyStatusList. EnemyId and IsBoss must be set before
 * StartListening.
 */
using System;
using UnityEngine;
using UniRx;


namespace Battle.Main {
    public class EnemyPositionIcon :  BattleMainListener
    {
        protected float mMinPosition = 0.0f;
        protected float mMaxPosition = 0.0f;
        protected bool mIsFirstEnemy = false;
        /// <summary>
        /// Index into EnemyStatusList; it stays -1 until set, and StartListening indexes the list
        /// with it.
        /// </summary>
        protected int   mEnemyId = -1;
        protected bool mIsBoss = false;
        /// <summary>
        /// The grow tween started on status 7; ExpansionEnd replaces it with the shrink-back tween.
        /// </summary>
        protected TweenScale tweenScale;

        protected CompositeDisposable mEventResources = new CompositeDisposable();

        public bool IsFirstEnemy{
            get { return mIsFirstEnemy; }
            set { mIsFirstEnemy = value; }
        }

        public int EnemyId
        {
            get { return mEnemyId; }
            set { mEnemyId = value; }
        }

        public bool IsBoss
        {
            set { mIsBoss = value;}
        }

        public IDisposable StartListening() {
            var main = BattleMainScene.Instance;

            // Track bounds in world x, found once by scene object name; both position icon types
            // use the same two objects.
            mMinPosition = GameObject.Find("StartPosition").gameObject.transform.position.x;
            mMaxPosition = GameObject.Find("EndPosition").gameObject.transform.position.x;

            var sprite = GetComponent<UISprite> ();
            if (mIsBoss) {
                sprite.spriteName = "battle_header_enemyposition_boss_off";
            } else {
                sprite.spriteName = "battle_header_enemyposition_off";
            }

            sprite.MakePixelPerfect ();
            sprite.depth = 150;
            // Depth is 150 minus the id, so id 3 gives 147 and earlier enemies draw over later
            // ones.
            sprite.depth -= mEnemyId;
            // Starts invisible; the marker is shown only once it stands at or beyond the track
            // start.
            sprite.alpha = 0.0f;

            // World x per unit of way length; for example, a track from -1 to 1 with WayLength 40
            // gives 0.05 per unit.
            var moveRange = (mMaxPosition - mMinPosition) / main.WayLength;

            // Enemy status from the previous frame, so the forward tween starts once per entry
            // into status 7 rather than on every frame.
            var prevStatus = -1;

            transform.position = new Vector3(mMinPosition + moveRange * main.EnemyStatusList[mEnemyId].CurrentPosition, transform.position.y);

            return Observable.EveryUpdate ()
                .Select (_ => main.FieldEnemy)
                .Subscribe (enemy => {
                    if (mIsFirstEnemy) {
                        //　開戦した場合
                        if (enemy != null) {
                            // Swaps each _off sprite name set above for its lit form once a field
                            // enemy exists.
                            if (sprite.spriteName == "battle_header_enemyposition_off") {
                                sprite.spriteName = "battle_header_enemyposition";
                            }else if (sprite.spriteName == "battle_header_enemyposition_boss_off") {
                                sprite.spriteName = "battle_header_enemyposition_boss";
                            }

                            var status = enemy.Status;

                            // Status 7 starts a 6-second tween forward by DecreasedMoveDistance,
                            // clamped to the track end, together with a 1.5-second grow to 2x.
                            // Under CONTINUE, status 7 falls through to the snap branch instead.
                            if(status == 7 && main.GameStatus != BattleMainScene.GameState.CONTINUE) {
                                if(prevStatus != status) {
                                    var oldPos = this.transform.position.x;
                                    var endPos = oldPos + (moveRange * main.DecreasedMoveDistance);
                                    if(mMaxPosition < endPos){
                                        endPos = mMaxPosition;
                                    }

                                    iTween.MoveTo(this.gameObject, iTween.Hash(
                                        "x", endPos,
                                        "y", this.transform.position.y,
                                        "time", 6f,
                                        "oncomplete", "MoveReset",
                                        "oncompletetarget", this.gameObject));

                                    tweenScale = TweenScale.Begin(this.gameObject, 1.5f, new Vector3(2f, 2f, 1f));
                                    tweenScale.style = UITweener.Style.Once;
                                    tweenScale.ignoreTimeScale = false;

                                    EventDelegate.Set(tweenScale.onFinished, ExpansionEnd);
                                }
                            } else if(status == 1 || status == 2 ||
                                    ( main.GameStatus == BattleMainScene.GameState.CONTINUE) || status == 7
                                    || main.GameStatus == BattleMainScene.GameState.ENEMY_SORTIE) {


                                // A running move tween is stopped first so it does not drag the
                                // marker away from the snapped spot.
                                if(0 < iTween.Count(this.gameObject)) { iTween.Stop(this.gameObject); }
                                // Example: min -1, range 0.05 and CurrentPosition 12 give -0.4;
                                // anything past the end is clamped to the max.
                                var movePos = mMinPosition + moveRange * main.CurrentPosition;
                                if(mMaxPosition < movePos) {
                                    movePos = mMaxPosition;
                                }

                                transform.position = new Vector3(movePos, transform.position.y);
                            }

                            prevStatus = enemy.Status;

                            if(sprite.alpha < 1) {
                                // 最初の位置より先に進んでいたら
                                Vector3 pos = this.transform.position;
                                // Becomes visible once at or past the start; an invisible marker
                                // stays hidden until then.
                                if(pos.x >= mMinPosition) {
                                    sprite.alpha = 1.0f;
                                }
                            }
                        }
                    } else {
                        // Markers other than the first enemy's follow their own list entry every
                        // frame, with no tween and no clamp.
                        var movePos = mMinPosition + moveRange * main.EnemyStatusList[mEnemyId].CurrentPosition;
                        this.transform.position = new Vector3(movePos, transform.position.y);

                        // 開戦後、現在位置より前方にいる敵はPositionIconを表示する
                        if(sprite.alpha < 1) {
                            // Reveal needs a field enemy or a state other than WAIT, plus a
                            // position above zero; once shown, the marker is never hidden again
                            // here.
                            if(main.FieldEnemy != null || main.GameStatus != BattleMainScene.GameState.WAIT) {
                                // 最初の位置より先に進んでいたら
                                if(this.transform.position.x >= mMinPosition && 0 < main.EnemyStatusList[mEnemyId].CurrentPosition) {
                                    sprite.alpha = 1.0f;
                                }
                            }
                        }
                    }
                }).AddTo(mEventResources);
        }

        /// <summary>
        /// Zero-time tween to the track midpoint; it uses the bounds found in StartListening, so
        /// before that call both bounds are 0.
        /// </summary>
        public void SetCenterPosition() {
            var centralPosX = (mMinPosition + mMaxPosition) / 2 ;

            iTween.MoveTo(this.gameObject, iTween.Hash(
                "x", centralPosX,
                "y", this.transform.position.y,
                "time", 0.0f,
                "oncomplete", "MoveReset",
                "oncompletetarget", this.gameObject));
        }

        public void OnDestroy() {
            Destroy(gameObject);
            mEventResources.Dispose();
        }

        /// <summary>
        /// Empty target named as iTween's oncomplete callback by the tweens above.
        /// </summary>
        protected void MoveReset() {
        }

        /// <summary>
        /// Second half of the status-7 pulse: hooked to the grow tween's onFinished, it returns the
        /// scale to 1 over 1.5 seconds.
        /// </summary>
        public void ExpansionEnd() {
            tweenScale = TweenScale.Begin(this.gameObject, 1.5f, new Vector3(1f, 1f, 1f));
            tweenScale.style = UITweener.Style.Once;
            tweenScale.ignoreTimeScale = false;
        }
    }
};
