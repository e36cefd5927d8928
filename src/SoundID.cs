/// <summary>
/// Sound IDs for SoundManager.Play and Preload; each value is the resource file name under Sound/se
/// or Sound/bgm. SoundManager picks the kind only from the prefix: a value starting with "bgm" is
/// looping background music, and every other value here is a sound effect. The two integers at the
/// end are limits for Play's withoutOverlap mode.
/// </summary>
public static class SoundID
{
    /// <summary>
    /// Resolves to Sound/se/se_0001 and plays once at the SE volume; the monitor destroys its
    /// source after it stops playing.
    /// </summary>
    public static readonly string SE_0001 = "se_0001";
    /// <summary>
    /// Resolves to Sound/bgm/bgm_0001 and loops. Playing it replaces the current BGM, and replaying
    /// it while it is current is ignored, because the current source is named after the clip.
    /// </summary>
    public static readonly string BGM_0001 = "bgm_0001";
    public static readonly string SE_0002 = "se_0002";
    public static readonly string SE_0003 = "se_0003";
    public static readonly string SE_0004 = "se_0004";
    public static readonly string SE_0005 = "se_0005";
    /// <summary>
    /// BGM and SE values are interleaved, but order and field name play no part, since only the
    /// string value is looked up.
    /// </summary>
    public static readonly string BGM_0002 = "bgm_0002";
    public static readonly string SE_0006 = "se_0006";
    public static readonly string SE_0007 = "se_0007";
    public static readonly string SE_0008 = "se_0008";
    public static readonly string SE_0009 = "se_0009";
    public static readonly string SE_0010 = "se_0010";
    public static readonly string SE_0011 = "se_0011";
    public static readonly string SE_0012 = "se_0012";
    public static readonly string SE_0013 = "se_0013";
    public static readonly string SE_0014 = "se_0014";
    public static readonly string SE_0015 = "se_0015";
    public static readonly string SE_0016 = "se_0016";
    public static readonly string SE_0017 = "se_0017";
    public static readonly string SE_0018 = "se_0018";
    public static readonly string BGM_0003 = "bgm_0003";
    public static readonly string BGM_0004 = "bgm_0004";
    public static readonly string BGM_0005 = "bgm_0005";
    public static readonly string BGM_0006 = "bgm_0006";
    public static readonly string SE_0019 = "se_0019";
    public static readonly string SE_0020 = "se_0020";
    public static readonly string SE_0021 = "se_0021";
    public static readonly string SE_0022 = "se_0022";
    public static readonly string SE_0023 = "se_0023";
    public static readonly string SE_0024 = "se_0024";
    public static readonly string SE_0025 = "se_0025";
    public static readonly string SE_0026 = "se_0026";
    public static readonly string SE_0027 = "se_0027";
    public static readonly string SE_0028 = "se_0028";
    public static readonly string SE_0029 = "se_0029";
    public static readonly string SE_0030 = "se_0030";
    public static readonly string SE_0031 = "se_0031";
    public static readonly string SE_0032 = "se_0032";
    public static readonly string SE_0033 = "se_0033";
    public static readonly string SE_0034 = "se_0034";
    public static readonly string SE_0035 = "se_0035";
    public static readonly string SE_0036 = "se_0036";
    public static readonly string SE_0037 = "se_0037";
    public static readonly string SE_0038 = "se_0038";
    public static readonly string SE_0039 = "se_0039";
    public static readonly string SE_0040 = "se_0040";
    public static readonly string SE_0041 = "se_0041";
    public static readonly string SE_0042 = "se_0042";
    public static readonly string SE_0043 = "se_0043";
    public static readonly string SE_0044 = "se_0044";
    public static readonly string SE_0045 = "se_0045";
    public static readonly string SE_0046 = "se_0046";
    public static readonly string SE_0047 = "se_0047";
    public static readonly string SE_0048 = "se_0048";
    public static readonly string SE_0049 = "se_0049";
    public static readonly string SE_0050 = "se_0050";
    public static readonly string SE_0051 = "se_0051";
    public static readonly string SE_0052 = "se_0052";
    /// <summary>
    /// Like every bgm value, its volume follows SetBgmVolume even while it plays; a playing SE
    /// source keeps the volume it was given when it started.
    /// </summary>
    public static readonly string BGM_0007 = "bgm_0007";
    public static readonly string SE_0053 = "se_0053";
    public static readonly string SE_0054 = "se_0054";
    public static readonly string SE_0055 = "se_0055";
    public static readonly string SE_0056 = "se_0056";
    public static readonly string SE_0057 = "se_0057";
    public static readonly string BGM_0008 = "bgm_0008";
    public static readonly string SE_0058 = "se_0058";
    public static readonly string SE_0059 = "se_0059";
    public static readonly string SE_0060 = "se_0060";
    public static readonly string SE_0061 = "se_0061";
    public static readonly string SE_0062 = "se_0062";
    public static readonly string SE_0063 = "se_0063";
    public static readonly string SE_0064 = "se_0064";
    /// <summary>
    /// Renaming a value needs the file under Sound/se renamed too, since Play loads by the exact
    /// string and plays nothing when the load returns null.
    /// </summary>
    public static readonly string SE_0065 = "se_0065";

    /// <summary>
    /// Sound kinds, passed to SoundManager.Play as its overlapCount: how many sounds of the kind
    /// may play at once when withoutOverlap is set.
    /// </summary>
    public const int TYPE_SE = 1;
    /// <summary>
    /// Equal to Play's default overlapCount and to PlayID.FirstPlay. With limit 2, a third sound
    /// played without overlap stops the oldest; with TYPE_SE each new one stops the previous. The
    /// list is shared by all such sounds, whatever limit each used.
    /// </summary>
    public const int TYPE_VOICE = 2;
}
