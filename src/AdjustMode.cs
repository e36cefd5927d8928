using UnityEngine;

/// <summary>
/// How UITextureUtil.AdjustTexture resizes a texture widget; the aspect ratio is always kept.
/// </summary>
public class AdjustMode
{
	private Vector2 mSize;
	private bool mWidthOnly;

	/// <summary>
	/// Covers the whole area: the widget becomes at least as wide and as high as size, and
	/// overflows it on one side when the aspect ratios differ.
	/// </summary>
	public static AdjustMode FitOutside(Vector2 size)
	{
		return new AdjustMode { mSize = size };
	}

	/// <summary>
	/// Makes the widget exactly width wide; its height may overflow.
	/// </summary>
	public static AdjustMode FitWidthOutside(float width)
	{
		return new AdjustMode { mSize = new Vector2(width, 0), mWidthOnly = true };
	}

	/// <summary>
	/// The size for a widget of the given size.
	/// </summary>
	public Vector2 GetSize(Vector2 size)
	{
		// A widget without size stays as it is.
		if (size.x <= 0 || size.y <= 0)
		{
			return size;
		}

		var scale = mSize.x / size.x;
		if (!mWidthOnly)
		{
			scale = Mathf.Max(scale, mSize.y / size.y);
		}
		return size * scale;
	}
}
