using UnityEngine;

public static class UITextureUtil
{
	/// <summary>
	/// Resizes the widget by mode, from its present size. Call MakePixelPerfect first to start
	/// from the size of the image itself.
	/// </summary>
	public static void AdjustTexture(UITexture texture, AdjustMode mode)
	{
		var size = mode.GetSize(new Vector2(texture.width, texture.height));
		texture.SetDimensions(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));
	}
}
