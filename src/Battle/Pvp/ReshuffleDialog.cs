/*
 * Timed reshuffle prompt. Setup stores the callbacks, enables the button and starts a per-tick
 * countdown that updates the label, disables the button at zero, and closes the dialog at -0.5 or
 * below. Tapping the button runs the click callback and then closes. Close stops the countdown,
 * hides the dialog and runs the close callback, which OnDestroy clears first.
 */
using System;
using UniRx;
using UnityEngine;

namespace Battle.Pvp
{
    /// <summary>
    /// @class 連撃再編成の情報を表示するダイアログ.
    /// </summary>
    public class ReshuffleDialog : MonoBehaviour
    {
        /// <summary>
        /// 残り時間を表示するラベル.
        /// </summary>
        [SerializeField] protected UILabel Label;

        [SerializeField] protected UIButton Button;

        protected float mDelayTime;

        protected System.Action mOnClickButtonCallback;

        protected System.Action mOnCloseCallback;

        protected System.IDisposable mStream;

        protected void OnDestroy()
        {
            mOnClickButtonCallback = null;
            mOnCloseCallback = null;
            Close();
        }

        /// <summary>
        /// 連撃再編ダイアログのセットアップ.
        /// </summary>
        public void Setup(float time, System.Action onClickButton = null, System.Action onClose = null)
        {
            mDelayTime = time;
            mOnClickButtonCallback = onClickButton;
            mOnCloseCallback = onClose;
            Button.enabled = true;

            EventDelegate.Add(Button.onClick, OnClickReshuffleButton);

            // 各種タイマー系を設定.
            mStream = BattleObservable.CreateTimeScaledTimeSpanObservable(1.0f).Subscribe(_ =>
            {
                // With a time of 2.5, the ticks give 1.5 (label "1") and 0.5 (label "0"), then
                // -0.5, which closes. With a time of 3, the label shows 2, then 1, then 0 with the
                // button disabled, and the fourth tick closes.
                mDelayTime--;
                if (-0.5f >= mDelayTime)
                {
                    Close();
                }
                else
                {
                    if (0.0f >= mDelayTime)
                    {
                        Button.enabled = false;
                    }
                    // The cast truncates toward zero, so 0.5 shows as 0.
                    Label.text = ((int)mDelayTime).ToString();
                }
            });
        }

        /// <summary>
        /// 「×」ボタンが押された時に呼ばれます.
        /// </summary>
        public void OnClickReshuffleButton()
        {
            if (null != mOnClickButtonCallback)
            {
                mOnClickButtonCallback();
            }

            Close();
        }

        public void Close()
        {
            if (null != mStream)
            {
                mStream.Dispose();
                // Setting the stream to null keeps a later Close, such as the one in OnDestroy,
                // from disposing it twice.
                mStream = null;
            }
            gameObject.SetActive(false);

            if (null != mOnCloseCallback)
            {
                mOnCloseCallback();
            }
        }
    }
}
