// Stand-in for NGUI: UIRect and UIWidget, the base of every widget and panel. Anchors, pivot, size,
// depth and colour keep their values; nothing is laid out or drawn.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	// The nearest UIRect above this one.
	public UIRect parent
	{
		get
		{
			var p = transform.parent;
			return p == null ? null : NGUITools.FindInParents<UIRect>(p.gameObject);
		}
	}

	public UIRoot root
	{
		get { return NGUITools.FindInParents<UIRoot>(gameObject); }
	}

	// No layout engine: anchors keep their values and move nothing.
	public void ResetAnchors() { }

	public void UpdateAnchors() { }

	public void ResetAndUpdateAnchors() { }

	// Anchors the four edges to go's edges, offset by the given pixels.
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		var t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
	}
}

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = Math.Max(0, value); }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = Math.Max(0, value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	// The left and bottom edges in the parent's space (the game's version of NGUI has these for
	// SetRect).
	public float x
	{
		get { return transform.localPosition.x - NGUIMath.GetPivotOffset(mPivot).x * mWidth; }
	}

	public float y
	{
		get { return transform.localPosition.y - NGUIMath.GetPivotOffset(mPivot).y * mHeight; }
	}

	public virtual Texture mainTexture
	{
		get { return null; }
		set { }
	}

	public virtual Material material
	{
		get { return null; }
		set { }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// Places the widget so that its bottom-left corner is at (x, y) of the parent's space.
	public void SetRect(float x, float y, float width, float height)
	{
		var po = NGUIMath.GetPivotOffset(mPivot);
		var pos = transform.localPosition;
		pos.x = Mathf.Floor(x + width * po.x + 0.5f);
		pos.y = Mathf.Floor(y + height * po.y + 0.5f);
		transform.localPosition = pos;
		this.width = Mathf.FloorToInt(width + 0.5f);
		this.height = Mathf.FloorToInt(height + 0.5f);
	}

	// Sprites and textures would size themselves to their image; sizes stay as they are here.
	public virtual void MakePixelPerfect() { }
}
