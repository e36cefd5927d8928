/*
 * Derives status figures: current action points from the recovery time, the main party, and a cost
 * bonus from the player's grade row.
 */
using Data.Gen;
using Data.Player;
using System.Linq;

public static class PlayerStatusExtension
{
    /// <summary>
    /// AP above MaxAP is returned unchanged; otherwise the result comes from the time left, not
    /// from AP. Example: MaxAP 50, 650 seconds left and interval 300 give ceil(650 / 300) = 3, so
    /// the result is 47.
    /// </summary>
    public static int MathAP(this Status status)
    {
        if (status.AP > status.MaxAP)
        {
            return status.AP;
        }
        var remain = status.RecoveryTime - WebAPI.Time.Now;
        if (remain.TotalSeconds < 1)
        {
            return status.MaxAP;
        }
        var setting = MasterData.Get<MstSettingParams>("ACTION_POINT_RECOVERY_INTERVAL_TIME");
        var interval = int.Parse(setting.sp_value);
        return status.MaxAP - UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Floor((float)remain.TotalSeconds) / interval);
    }
    public static Data.Player.Party GetMainParty(this Status status)
    {
        var parties = PlayerData.Party.Select(x => x.Value);
        // Falls back to the first party when none has SelectFlag 1; with no parties, First throws.
        return parties.FirstOrDefault(x => x.SelectFlag == 1) ?? parties.First();
    }
    /// <summary>
    /// Adds each bonus param whose type is 4; a missing grade row gives 0.
    /// </summary>
    public static int GetPartyCostBonus(this Status status)
    {
        int total = 0;
        var grade = MasterData.Get<MstGrade>(status.Grade.ToString());
        if (grade != null)
        {
            if (grade.mgr_bonus_type1 == 4)
            {
                total += (int)grade.mgr_bonus_param1;
            }
            if (grade.mgr_bonus_type2 == 4)
            {
                total += (int)grade.mgr_bonus_param2;
            }
            if (grade.mgr_bonus_type3 == 4)
            {
                total += (int)grade.mgr_bonus_param3;
            }
        }
        return total;
    }
}
