/*
 * Splits a press into a tap or a long press and forwards each as a named message to
 * ReceiveGameObject, or to its own GameObject when none is set. OnPress stamps the touch and
 * enters Press. Update moves it to LongPress once it is held past threshold seconds and sends the
 * long-click message. Release sends the tap message from Press or the long-release message from
 * LongPress, then resets to None.
 */
using UnityEngine;

public class QuestLongPress : MonoBehaviour {
    public enum State
    {
        None,
        Press,
        LongPress,
    }
    [SerializeField]
    private GameObject ReceiveGameObject;
    [SerializeField]
    private float threshold = 0.35f;
    [SerializeField]
    private string OnLongClickFunction = "OnLongClick";
    [SerializeField]
    private string OnNormalTapFunction = "OnNormalTap";
    [SerializeField]
    private string OnLongReleaseFunction = "OnLongRelease";
    private UICamera.MouseOrTouch mTouch;
    private State mState;

    void OnPress(bool isDown)
    {
        if (isDown)
        {
            mTouch = UICamera.currentTouch;
            mTouch.pressTime = RealTime.time;
            mState = State.Press;
        }
        else
        {
            if (UICamera.currentTouch == mTouch)
            {
                mTouch = null;
            }
            switch(mState)
            {
            case State.Press :
                SetSendMessage(ReceiveGameObject, OnNormalTapFunction);
                break;
            case State.LongPress :
                    SetSendMessage(ReceiveGameObject, OnLongReleaseFunction);

                break;
            }
            mState = State.None;
        }
    }
    void Update()
    {
        // mTouch is cleared once the threshold passes either way; if the touch's clickNotification
        // is None, the state stays Press, so release still sends the tap message.
        if (mState == State.Press && mTouch != null && mTouch.deltaTime > threshold)
        {
            if (mTouch.clickNotification != UICamera.ClickNotification.None)
            {
                SetSendMessage(ReceiveGameObject, OnLongClickFunction);
                mState = State.LongPress;
            }
            mTouch = null;
        }
    }

    private void SetSendMessage(GameObject receiveGameObject, string functionName)
    {
        if (receiveGameObject == null)
        {
            SendMessage(functionName);
        }
        else
        {
            receiveGameObject.SendMessage(functionName);
        }
    }
}
