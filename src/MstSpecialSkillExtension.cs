/*
 * Reads a special skill row. Two helpers build a "Voice/"-prefixed path from mss_voice_key, and
 * two map mss_effect1 to a score of 0, 1 or 3, one for battle and one for PvP.
 */
using Data.Gen;

public static class MstSpecialSkillExtension
{
    /// <summary>
    /// Returns an empty string for a null or empty key; a key of "0" still yields "Voice/0".
    /// </summary>
    public static string GetVoicePath(this MstSpecialSkill skill)
    {
        if (string.IsNullOrEmpty(skill.mss_voice_key))
        {
            return string.Empty;
        }
        return string.Format("Voice/{0}", skill.mss_voice_key);
    }
    /// <summary>
    /// Unlike GetVoicePath, this returns null instead of an empty string and also treats the key
    /// "0" as absent; key "abc" gives "Voice/abc".
    /// </summary>
    public static string GetVoiceKey(this MstSpecialSkill skill)
    {
        string voice = skill.mss_voice_key;
        return !string.IsNullOrEmpty(voice) && "0" != voice ? string.Format("Voice/{0}", voice) : null;
    }

    /// <summary>
    /// Only mss_effect1 counts. Codes 6, 7, 11, 20 and 21 give 1; codes 8 to 10 and 17 to 19 give
    /// 3; all others, including 15, give 0.
    /// </summary>
    public static int GetPropernessInBattle(this MstSpecialSkill skill)
    {
        switch ((int)skill.mss_effect1)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
                return 0 * 1;
            case 6:
            case 7:
                return 1 * 1;
            case 8:
            case 9:
            case 10:
                return 3 * 1;
            case 11:
                return 1 * 1;
            case 12:
            case 13:
            case 14:
                return 0 * 1;
            case 16:
                return 0 * 1;
            case 17:
            case 18:
            case 19:
                return 3 * 1;
            case 20:
            case 21:
                return 1 * 1;
            default:
                return 0;
        }
    }
    /// <summary>
    /// Differs from the battle table only at codes 1 and 3, which give 1 here, and at 6, 7, 11, 20
    /// and 21, which give 0 here.
    /// </summary>
    public static int GetPropernessInPvP(this MstSpecialSkill skill)
    {
        switch ((int)skill.mss_effect1)
        {
            case 1:
                return 1;
            case 2:
                return 0;
            case 3:
                return 1;
            case 4:
            case 5:
            case 6:
            case 7:
                return 0;
            case 8:
            case 9:
            case 10: 
                return 3;
            case 11:
                return 0;
            case 12:
            case 13:
            case 14:
                return 0;
            case 16:
                return 0;
            case 17:
            case 18:
            case 19:
                return 3;
            case 20:
            case 21:
                return 0;
            default:
                return 0;
        }
    }
}
