// Stand-in for NGUI: UITweener and the tweens the game uses (TweenAlpha, TweenColor, TweenPosition,
// TweenScale). A tween takes no time: on its next Update after it is enabled or played it applies
// its end value (to, or from when played in reverse); a Once tween then disables itself and runs
// onFinished, a Loop or PingPong tween keeps the end value and stays enabled.
using System.Collections.Generic;
using UnityEngine;

// Abstract in NGUI; concrete here so that a scene's UITweener field can hold a blank one.
public class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public static UITweener current;

	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[SerializeField] protected bool mForward = true;

	void Update()
	{
		OnUpdate(mForward ? 1f : 0f, true);
		if (style != Style.Once) return;
		enabled = false;
		if (current == this) return;
		var before = current;
		current = this;
		try
		{
			EventDelegate.Execute(onFinished);
		}
		finally
		{
			current = before;
		}
	}

	// Applies the value at factor (0 = from, 1 = to).
	protected virtual void OnUpdate(float factor, bool isFinished) { }

	public void Play(bool forward)
	{
		mForward = forward;
		enabled = true;
	}

	// Gets (or adds) the tween on the object and starts it forward, as a Once tween.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		var comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mForward = true;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect Target
	{
		get { return GetComponent<UIRect>() ?? GetComponentInChildren<UIRect>(); }
	}

	public float value
	{
		get
		{
			var rect = Target;
			return rect != null ? rect.alpha : 1f;
		}
		set
		{
			var rect = Target;
			if (rect != null) rect.alpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		var comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		return comp;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget Target
	{
		get { return GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(); }
	}

	public Color value
	{
		get
		{
			var w = Target;
			return w != null ? w.color : Color.black;
		}
		set
		{
			var w = Target;
			if (w != null) w.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Vector3.Lerp(from, to, factor);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Vector3.Lerp(from, to, factor);
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		var comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return comp;
	}
}
