/*
 * Turns a flick on the battle field into a rotation request. OnPress stores the press point in
 * world space. OnDrag waits for a drag step of at least 20 on its dominant axis, compares the
 * stored point with the current pointer around CenterPosition, and sends the turn direction to the
 * main or PvP scene. mIsMouseUp lets only one rotation fire per press, and releasing sets it back
 * to true.
 */
namespace Battle
{
    using UnityEngine;
    using System;

    public class RotateCharacter : MonoBehaviour
    {
        [SerializeField]
        public Transform CenterPosition;
        protected Vector2 mCenterVec;
        protected Vector2 mStartMouseVec;
        protected Vector2 mNowMouseVec;
        protected bool mIsMouseUp;
        protected Camera mCamera;

        protected void Start()
        {
            if(BattleContext.Contents == BattleContext.ContentType.MAIN)
            {
                mCamera = BattleMainScene.Instance.MainCamera;
            }
            else
            {
                mCamera = BattlePvpScene.Instance.MainCamera;
            }
            // The centre is read once in Start, so moving CenterPosition later does not change it.
            mCenterVec = (Vector2)CenterPosition.position;
            mIsMouseUp = true;
        }

        public void OnPress(bool isDown)
        {
            if(isDown)
            {
                mStartMouseVec = (Vector2)mCamera.ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                mIsMouseUp = true;
            }
        }
        public void OnDrag(Vector2 vec)
        {
            int adjust = 20;
            // Only the larger axis is kept, so the threshold applies to one axis. For example,
            // (25, 30) becomes (0, 30) and counts as a flick.
            if(Mathf.Abs(vec.x) > Mathf.Abs(vec.y))
            {
                vec.y = 0;
            }
            else
            {
                vec.x = 0;
            }

            bool isFlick = false;
            if(vec.y >= adjust || vec.y <= -adjust || vec.x >= adjust || vec.x <= -adjust)
            {
                isFlick = true;
            }

            if(isFlick && mIsMouseUp)
            {
                mIsMouseUp = false;
                mNowMouseVec = (Vector2)mCamera.ScreenToWorldPoint(Input.mousePosition);
                int ang = CheckPointSide(mCenterVec, mStartMouseVec, mNowMouseVec) * -1;
                if(BattleContext.Contents == BattleContext.ContentType.MAIN)
                {
                    BattleMainScene.Instance.RotateFieldInfo(ang);
                }
                else
                {
                    BattlePvpScene.Instance.OnRotatePlayers(ang);
                }
            }
        }

        protected int CheckPointSide(Vector2 centerPoint, Vector2 startPoint, Vector2 endPoint)
        {
            Vector2 v1 = centerPoint;
            Vector2 v2 = startPoint;
            Vector2 v3 = endPoint;
            // This is the sign of the triangle's signed area. For centre (0,0), start (1,0) and
            // end (0,1), it gives 1 for a counter-clockwise swing, which the caller negates to -1.
            // It gives 0 when the three points lie on one line.
            return Math.Sign(v1.x * (v2.y - v3.y) + v2.x * (v3.y - v1.y) + v3.x * (v1.y - v2.y));
        }
    }
}
