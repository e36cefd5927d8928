/// <summary>
/// Sound kinds as an enum, passed to SoundManager.Play as its overlapCount; the values are
/// SoundID's TYPE_ constants.
/// </summary>
public enum SoundChannel
{
	SE = SoundID.TYPE_SE,
}
