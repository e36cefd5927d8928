/*
 * Pause dialog with one button. Setup stores a click callback and a close callback and registers
 * the button handler. A tap runs the click callback, then Close hides the dialog and runs the
 * close callback. OnDestroy clears both callbacks before calling Close, so destruction triggers
 * neither.
 */
using System;
using UnityEngine;

namespace Battle.Pvp
{
    public class PauseDialog : MonoBehaviour
    {
        [SerializeField] protected UIButton Button;

        protected float mDelayTime;

        protected System.Action mOnClickButtonCallback;

        protected System.Action mOnCloseCallback;

        protected void OnDestroy()
        {
            mOnClickButtonCallback = null;
            mOnCloseCallback = null;
            Close();
        }

        /// <summary>
        /// ダイアログを設定する.
        /// </summary>
        public void Setup(System.Action onClickButton = null, System.Action onClose = null)
        {
            mOnClickButtonCallback = onClickButton;
            mOnCloseCallback = onClose;
            Button.enabled = true;

            EventDelegate.Add(Button.onClick, OnClickCloseButton);
        }

        /// <summary>
        /// 「×」ボタンが押された時に呼ばれます.
        /// </summary>
        public void OnClickCloseButton()
        {
            if (null != mOnClickButtonCallback)
            {
                mOnClickButtonCallback();
            }

            // Close always follows the click callback, so one tap both reports the press and
            // dismisses the dialog.
            Close();
        }

        public void Close()
        {
            gameObject.SetActive(false);

            if (null != mOnCloseCallback)
            {
                mOnCloseCallback();
            }
        }
    }
}
