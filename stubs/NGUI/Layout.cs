// Stand-in for NGUI: the containers (UIRoot, UIPanel, UIDrawCall's clipping, UIGrid, UIScrollView,
// UICenterOnChild, UIWrapContent). Grids and wrap contents really place their children on their
// cells; panels and scroll views keep their values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public bool fitWidth;
	public bool fitHeight = true;
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}
}

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	public OnClippingMoved onClipMove;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	// Nothing is clipped away here.
	public bool IsVisible(UIWidget w)
	{
		return true;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	// NGUI's default is None; without scene files the game's grids sort by name (it names their
	// items with zero-padded numbers for that). A custom comparison, when set, is used instead.
	public Sorting sorting = Sorting.Alphabetic;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public Comparison<Transform> onCustomSort;

	void Start()
	{
		Reposition();
	}

	// The children in the order the grid places them.
	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		foreach (Transform t in transform) list.Add(t);
		if (onCustomSort != null && sorting != Sorting.None) list.Sort(onCustomSort);
		else if (sorting == Sorting.Alphabetic) list = list.OrderBy(t => t.name, StringComparer.Ordinal).ToList();
		return list;
	}

	// Puts each child on its cell, row by row (or column by column), from the pivot corner.
	public void Reposition()
	{
		var list = GetChildList();
		int x = 0, y = 0, maxX = 0, maxY = 0;
		foreach (var t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Vertical
				? new Vector3(cellWidth * y, -cellHeight * x, z)
				: new Vector3(cellWidth * x, -cellHeight * y, z);
			maxX = Math.Max(maxX, x);
			maxY = Math.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (pivot == UIWidget.Pivot.TopLeft) return;
		var po = NGUIMath.GetPivotOffset(pivot);
		float fx, fy;
		if (arrangement == Arrangement.Vertical)
		{
			fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
			fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
		}
		else
		{
			fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
			fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
		}
		foreach (var t in list)
		{
			var pos = t.localPosition;
			pos.x -= fx;
			pos.y -= fy;
			t.localPosition = pos;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	public void ResetPosition() { }

	public void UpdatePosition() { }

	public bool RestrictWithinBounds(bool force, bool pushX, bool pushY)
	{
		return false;
	}

	public void Scroll(float delta) { }
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public OnCenterCallback onCenter;
	public SpringPanel.OnFinished onFinished;

	GameObject mCenteredObject;

	public GameObject centeredObject
	{
		get { return mCenteredObject; }
	}

	// Moves the scroll view's panel at once so that the target sits at the panel's centre, then
	// reports the new centre.
	public void CenterOn(Transform target)
	{
		if (target == null) return;
		var scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		var panel = scrollView != null ? scrollView.panel : null;
		if (panel != null)
		{
			var region = panel.baseClipRegion;
			var center = new Vector3(region.x + panel.clipOffset.x, region.y + panel.clipOffset.y, 0f);
			var offset = panel.transform.InverseTransformPoint(target.position) - center;
			if (scrollView.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
			if (scrollView.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
			offset.z = 0f;
			panel.transform.localPosition -= offset;
			panel.clipOffset += new Vector2(offset.x, offset.y);
		}
		mCenteredObject = target.gameObject;
		if (onCenter != null) onCenter(mCenteredObject);
		if (onFinished != null) onFinished();
	}
}

// Only its callback type is used (UICenterOnChild.onFinished).
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();
}

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;

	// At its start it orders the children by their place along the scroll direction and places
	// them one item apart, the first at 0.
	void Start()
	{
		ResetChildPositions(t => IsHorizontal() ? t.localPosition.x : -t.localPosition.y, Comparer<float>.Default);
	}

	// Orders the children by name and places them one item apart along the scroll direction.
	public void SortAlphabetically()
	{
		ResetChildPositions(t => t.name, StringComparer.Ordinal);
	}

	bool IsHorizontal()
	{
		var scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		return scrollView == null || scrollView.movement == UIScrollView.Movement.Horizontal;
	}

	void ResetChildPositions<TKey>(Func<Transform, TKey> order, IComparer<TKey> comparer)
	{
		var children = new List<Transform>();
		foreach (Transform t in transform) children.Add(t);
		children = children.OrderBy(order, comparer).ToList();
		bool horizontal = IsHorizontal();
		for (int i = 0; i < children.Count; i++)
		{
			children[i].localPosition = horizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
		}
	}
}
