/// <summary>
/// Voice IDs for SoundManager.Play and Preload. Every value starts with "sysvoice", so SoundManager
/// treats it as a voice: it loads from Sound/voice under that ID, plays once at the voice volume,
/// and goes to the monitor, which destroys it after playback. Each field name is its value with
/// "sysvoice_" replaced by "v_".
/// </summary>
public static class SystemVoiceID
{
    /// <summary>
    /// Resolves to Sound/voice/sysvoice_001_001_001. The string must match the file name exactly,
    /// because a missing file loads as null and Play then does nothing.
    /// </summary>
    public static readonly string v_001_001_001 = "sysvoice_001_001_001";
    public static readonly string v_001_002_001 = "sysvoice_001_002_001";
    public static readonly string v_001_002_002 = "sysvoice_001_002_002";
    public static readonly string v_002_002_001 = "sysvoice_002_002_001";
    public static readonly string v_003_002_001 = "sysvoice_003_002_001";
    public static readonly string v_003_002_002 = "sysvoice_003_002_002";
    public static readonly string v_004_002_001 = "sysvoice_004_002_001";
    public static readonly string v_004_002_002 = "sysvoice_004_002_002";
    public static readonly string v_005_002_001 = "sysvoice_005_002_001";
    public static readonly string v_005_002_002 = "sysvoice_005_002_002";
    public static readonly string v_006_002_001 = "sysvoice_006_002_001";
    public static readonly string v_006_002_002 = "sysvoice_006_002_002";
    public static readonly string v_007_002_001 = "sysvoice_007_002_001";
    /// <summary>
    /// Fields are not in numeric order, and lookups use only the string, so a new value can be
    /// added anywhere.
    /// </summary>
    public static readonly string v_005_003_001 = "sysvoice_005_003_001";
    public static readonly string v_005_003_002 = "sysvoice_005_003_002";
    public static readonly string v_005_003_003 = "sysvoice_005_003_003";
    public static readonly string v_005_003_004 = "sysvoice_005_003_004";
    public static readonly string v_006_004_001 = "sysvoice_006_004_001";
    public static readonly string v_007_004_001 = "sysvoice_007_004_001";
    public static readonly string v_001_004_001 = "sysvoice_001_004_001";
    public static readonly string v_007_004_002 = "sysvoice_007_004_002";
    public static readonly string v_005_004_001 = "sysvoice_005_004_001";
    public static readonly string v_001_004_002 = "sysvoice_001_004_002";
    public static readonly string v_007_004_003 = "sysvoice_007_004_003";
    public static readonly string v_005_004_002 = "sysvoice_005_004_002";
    public static readonly string v_001_004_003 = "sysvoice_001_004_003";
    public static readonly string v_007_004_004 = "sysvoice_007_004_004";
    public static readonly string v_005_004_003 = "sysvoice_005_004_003";
    public static readonly string v_001_005_001 = "sysvoice_001_005_001";
    public static readonly string v_007_005_001 = "sysvoice_007_005_001";
    public static readonly string v_005_005_001 = "sysvoice_005_005_001";
    public static readonly string v_007_006_001 = "sysvoice_007_006_001";
    public static readonly string v_006_007_001 = "sysvoice_006_007_001";
    public static readonly string v_006_007_002 = "sysvoice_006_007_002";
    public static readonly string v_006_007_003 = "sysvoice_006_007_003";
    public static readonly string v_006_007_004 = "sysvoice_006_007_004";
    public static readonly string v_006_008_001 = "sysvoice_006_008_001";
    public static readonly string v_001_008_001 = "sysvoice_001_008_001";
    /// <summary>
    /// Only the sysvoice prefix decides that this is a voice; the rest of the value is used
    /// unchanged as the file name.
    /// </summary>
    public static readonly string v_101_008_001 = "sysvoice_101_008_001";
    public static readonly string v_101_008_002 = "sysvoice_101_008_002";
    public static readonly string v_101_008_003 = "sysvoice_101_008_003";
    public static readonly string v_101_008_004 = "sysvoice_101_008_004";
    public static readonly string v_007_008_001 = "sysvoice_007_008_001";
    public static readonly string v_005_009_001 = "sysvoice_005_009_001";
    public static readonly string v_005_010_001 = "sysvoice_005_010_001";
    public static readonly string v_005_010_002 = "sysvoice_005_010_002";
    public static readonly string v_001_011_001 = "sysvoice_001_011_001";
    /// <summary>
    /// The pvp values follow the same prefix rule, so they load from the same voice folder as the
    /// numbered ones.
    /// </summary>
    public static readonly string v_pvp_001 = "sysvoice_pvp_001";
    public static readonly string v_pvp_002 = "sysvoice_pvp_002";
    public static readonly string v_pvp_003 = "sysvoice_pvp_003";
    public static readonly string v_pvp_004 = "sysvoice_pvp_004";
    public static readonly string v_pvp_005 = "sysvoice_pvp_005";
    public static readonly string v_pvp_006 = "sysvoice_pvp_006";
    public static readonly string v_pvp_007 = "sysvoice_pvp_007";
    public static readonly string v_pvp_008 = "sysvoice_pvp_008";
    public static readonly string v_pvp_009 = "sysvoice_pvp_009";
    public static readonly string v_pvp_010 = "sysvoice_pvp_010";
    public static readonly string v_pvp_011 = "sysvoice_pvp_011";
    public static readonly string v_pvp_012 = "sysvoice_pvp_012";
    public static readonly string v_pvp_013 = "sysvoice_pvp_013";
    public static readonly string v_pvp_014 = "sysvoice_pvp_014";
    public static readonly string v_pvp_015 = "sysvoice_pvp_015";
    /// <summary>
    /// Played through Play(string), a voice overlaps freely unless withoutOverlap is set; with it
    /// set, the voice joins the list shared with SEs, so reaching the limit can stop an SE as well.
    /// </summary>
    public static readonly string v_pvp_016 = "sysvoice_pvp_016";
}
