/*
 * Runs onLongPress when a touch stays down longer than threshold seconds of real time.
 */
using System.Collections.Generic;
using UnityEngine;

public class UILongPress : MonoBehaviour
{
  UICamera.MouseOrTouch mTouch;
  float pressTime;
  public float threshold = 0.35f;

  public List<EventDelegate> onLongPress = new List<EventDelegate>();

  void OnPress(bool pressed)
  {
    if (pressed)
    {
      // Only this touch is tracked; releasing a different touch does not cancel it.
      mTouch = UICamera.currentTouch;
      pressTime = RealTime.time;
    }
    else if (UICamera.currentTouch == mTouch)
    {
      mTouch = null;
    }
  }

  void Update()
  {
    if (mTouch != null && RealTime.time - pressTime > threshold)
    {
      // A notification of None means the touch no longer counts as a click, so no long press
      // fires.
      if (mTouch.clickNotification != UICamera.ClickNotification.None)
      {
        OnLongPress();
		var components = GetComponentsInParent<UIDragScrollView>();
		
		foreach (var drag in components) {
			// Parent drag views receive a release and pressed is cleared, so the same touch
			// neither keeps scrolling nor ends in a click.
			drag.SendMessage("OnPress", false);
		}
        mTouch.pressed = null;
      }
      mTouch = null;
    }
  }


  void OnLongPress()
  {
    EventDelegate.Execute(onLongPress);
  }
}
