/*
 * Moves the player's marker along the same header track as the enemy markers, between the
 * StartPosition and EndPosition scene objects. The marker sits a fixed 0.035 ahead of its computed
 * spot. Other code raises IsMoveForward or IsMoveReverse; the per-frame subscription then starts
 * one 5.25-second tween for a raised flag and rearms only when both flags are clear. Status 1 or 2
 * of the field enemy, or status 7 under CONTINUE, snaps the marker to the scene's current position
 * instead.
 */
using System;
using UnityEngine;
using UniRx;

namespace Battle.Main {
    public class PlayerPositionIcon :  BattleMainListener
    {
        protected float mMinPosition = 0.0f;
        protected float mMaxPosition = 0.0f;
        protected bool mIsMoveForward = false;
        protected bool mIsMoveReverse = false;
        /// <summary>
        /// World x per unit of way length, set in StartListening; SetCenterPosition also uses it.
        /// </summary>
        protected float mMoveRange = 0f;

        protected CompositeDisposable mEventResources = new CompositeDisposable();

        public bool IsMoveForward{
            get { return mIsMoveForward; }
            set { mIsMoveForward = value; }
        }

        public bool IsMoveReverse{
            get { return mIsMoveReverse; }
            set { mIsMoveReverse = value; }
        }


        public IDisposable StartListening() {
            var main = BattleMainScene.Instance;

            mMinPosition = GameObject.Find("StartPosition").gameObject.transform.position.x;
            mMaxPosition = GameObject.Find("EndPosition").gameObject.transform.position.x;

            mMoveRange = (mMaxPosition-mMinPosition)/main.WayLength;
            transform.position = new Vector2(mMinPosition+ main.CurrentPosition * mMoveRange +0.035f, transform.position.y);

            var sprite = GetComponent<UISprite> ();
            sprite.MakePixelPerfect ();
            sprite.depth = 150;
            // Depth 151 is one above the enemy markers' highest depth of 150, so this marker draws
            // over every enemy marker.
            sprite.depth += 1;

            // Shared by both directions; it stops a raised flag from restarting its tween on every
            // frame until both flags drop.
            var prevMoveFlag = false;

            return Observable.EveryUpdate ()
                .Select (_ => main.FieldEnemy)
                .Subscribe (enemy => {
                    if (enemy != null) {
                        var status = enemy.Status;

                        if(mIsMoveForward) {
                            if(prevMoveFlag == false) {
                                prevMoveFlag = true;
                                var oldPos = this.transform.position.x;
                                // Forward target is the current x plus DecreasedMoveDistance way
                                // units, clamped to the track end; a forward move needs a field
                                // enemy, while a reverse move does not.
                                var endPos = oldPos + (mMoveRange * main.DecreasedMoveDistance);
                                if(mMaxPosition < endPos){
                                    endPos = mMaxPosition;
                                }

                                iTween.MoveTo(this.gameObject, iTween.Hash(
                                    "x", endPos,
                                    "y", this.transform.position.y,
                                    "time", 5.25f,
                                    "oncomplete", "MoveReset",
                                    "oncompletetarget", this.gameObject));
                            }
                        } else  if(status == 1 || status == 2 ||
                                ( status == 7  && main.GameStatus == BattleMainScene.GameState.CONTINUE)) {
                        // 敵が横移動を中断した場合の位置調整

                            if(0 < iTween.Count(this.gameObject)) { iTween.Stop(this.gameObject); }
                            // Same mapping as the start position, clamped to the end; for example,
                            // min -1, range 0.05 and CurrentPosition 10 give -0.465.
                            var movePos = mMinPosition+ main.CurrentPosition * mMoveRange +0.035f;
                            if(mMaxPosition < movePos) {
                                movePos = mMaxPosition;
                            }
                            transform.position = new Vector3(movePos, transform.position.y);
                        }
                    }

                    if(mIsMoveReverse) {
                        if(prevMoveFlag == false) {
                            prevMoveFlag = true;
                            // 後退時
                            var endPos = mMinPosition + 0.035f + main.CurrentPosition * mMoveRange;

                            iTween.MoveTo(this.gameObject, iTween.Hash(
                                "x", endPos,
                                "y", this.transform.position.y,
                                "time", 5.25f,
                                "oncomplete", "MoveReset",
                                "oncompletetarget", this.gameObject));
                        }
                    }

                    // Rearms the one-shot guard so the next raised flag can start a new tween.
                    if(!mIsMoveForward && !mIsMoveReverse) {
                        prevMoveFlag = false;
                    }
                }).AddTo(mEventResources);
        }

        /// <summary>
        /// Jumps to the track midpoint shifted forward by CharacterLowestDistance way units; before
        /// StartListening, mMoveRange is 0, so no shift is applied.
        /// </summary>
        public void SetCenterPosition() {
            var main = BattleMainScene.Instance;
            var centralPosX = (mMinPosition + mMaxPosition) / 2;

            iTween.MoveTo(this.gameObject, iTween.Hash(
                "x", centralPosX + main.CharacterLowestDistance *mMoveRange,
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
    }
};
