// Stand-in for NGUI: the input controls UIInput (a text field keeping its value) and
// UIProgressBar/UISlider (a 0..1 value that runs onChange when it changes).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	[SerializeField] protected string mValue = "";

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? ""; }
	}
}

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished();

	public static UIProgressBar current;

	public OnDragFinished onDragFinished;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected UIWidget mBG;
	[SerializeField] protected float mValue = 1f;

	public UIWidget backgroundWidget
	{
		get { return mBG; }
		set { mBG = value; }
	}

	// Setting a new value runs onChange, as NGUI does while the bar is active.
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			if (current == null && isActiveAndEnabled)
			{
				current = this;
				try
				{
					EventDelegate.Execute(onChange);
				}
				finally
				{
					current = null;
				}
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}
