// Stand-in for NGUI: UIButtonColor, UIButton, UIEventTrigger and UIDragScrollView. The "OnClick"
// message (NGUI's UICamera sends it to the touched object; the host sends it for a tap) runs the
// onClick list.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[SerializeField] protected Color mDefaultColor = Color.white;
	[SerializeField] protected State mState = State.Normal;
	[SerializeField] protected bool mInitDone;

	// A field in NGUI; a property here, not serialized (a scene's fill would give it an empty
	// object), falling back to this object as NGUI does on init.
	GameObject mTweenTarget;

	public GameObject tweenTarget
	{
		get
		{
			if (mTweenTarget == null) mTweenTarget = gameObject;
			return mTweenTarget;
		}
		set
		{
			mTweenTarget = value;
		}
	}

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	// Takes the default colour from the target widget.
	protected virtual void OnInit()
	{
		mInitDone = true;
		var w = tweenTarget.GetComponent<UIWidget>();
		if (w != null) mDefaultColor = w.color;
	}

	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		var w = tweenTarget.GetComponent<UIWidget>();
		if (w == null) return;
		switch (state)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = mDefaultColor; break;
		}
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] protected string mNormalSprite;

	// NGUI's test: the button is enabled and its collider is. Objects without a collider count on
	// the component alone, since no scene file gives them one here.
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			var col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			var col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			mNormalSprite = value;
			if (mState == State.Normal) SetSprite(value);
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		var sprite = tweenTarget.GetComponent<UISprite>();
		if (sprite != null) mNormalSprite = sprite.spriteName;
	}

	public override void SetState(State state, bool immediate)
	{
		base.SetState(state, immediate);
		switch (state)
		{
			case State.Normal: SetSprite(mNormalSprite); break;
			case State.Hover: SetSprite(string.IsNullOrEmpty(hoverSprite) ? mNormalSprite : hoverSprite); break;
			case State.Pressed: SetSprite(pressedSprite); break;
			case State.Disabled: SetSprite(disabledSprite); break;
		}
	}

	protected void SetSprite(string sp)
	{
		var sprite = tweenTarget.GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(sp)) sprite.spriteName = sp;
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	// As NGUI does, a disabled collider stops the click; objects without one take it.
	void OnClick()
	{
		var col = GetComponent<Collider>();
		if (current != null || (col != null && !col.enabled)) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}

// Forwards drags to a scroll view; nothing is dragged here.
public class UIDragScrollView : MonoBehaviour
{
}
