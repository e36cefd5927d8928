using UnityEngine;

/// <summary>
/// Gives the widget on its object a vertical gradient, from Top at its upper edge to Bottom at
/// its lower edge, taken from a preset.
/// </summary>
public class GradientIcon : MonoBehaviour
{
	public Color Top = Color.white;
	public Color Bottom = Color.white;

	public void SetPreset(GradientIconPreset preset)
	{
		Top = preset.Top;
		Bottom = preset.Bottom;
	}
}

/// <summary>
/// The pairs of colours that GradientIcon is given.
/// </summary>
public class GradientIconPreset
{
	/// <summary>スキルレベルゲージ: yellow fading to orange.</summary>
	public static readonly GradientIconPreset SkillLevelGauge = new GradientIconPreset(new Color(1f, 0.95f, 0.45f), new Color(1f, 0.6f, 0.1f));

	public Color Top { get; private set; }
	public Color Bottom { get; private set; }

	public GradientIconPreset(Color top, Color bottom)
	{
		Top = top;
		Bottom = bottom;
	}
}
