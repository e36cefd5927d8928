using UnityEngine;
using Battle;

namespace Battle.Main {
    public class RestGauge : MonoBehaviour {
        [SerializeField]
            public Transform CurrentPositionTrans;

        protected float     mWidth;
        protected float     mCurrent;
        protected float     mMax;
        protected float     mOffset;

        public float Max {
            get { return mMax; }
            set { mMax = value;}
        }
        public float Current {
            get { return mCurrent; }
            // Stores the value and moves the marker to it.
            set {
                mCurrent = value;
                Transform posTrans = CurrentPositionTrans;
                if( null != posTrans ) {
                    Vector3 pos = posTrans.localPosition;
                    // Maps the value onto the sprite width measured from its centre, e.g. width
                    // 200, current 25 of max 100 gives 50 - 100 = -50; max must not be zero.
                    pos.x = mWidth * (mCurrent / mMax) + mOffset;
                    posTrans.localPosition = pos;
                }
            }
        }

        public void Awake() {
            UISprite si = gameObject.GetComponent<UISprite>();
            Vector2 s = si.localSize;
            mWidth = s.x;
            // Half the width, held negative, so the addition above moves the origin to the left
            // edge.
            mOffset = -(mWidth / 2);
        }
    }
};
