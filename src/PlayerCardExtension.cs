/*
 * Derives a player card's figures from master data. GetMaster and GetInfo fetch the MstCardStatus
 * and MstCardInfo rows using the same CardId key. GetSkillInfo follows a skill id from the info
 * row to MstSpecialSkill. MathStatus turns the status row's init, max and limit values into one
 * stat at the card's Level. The stat getters feed the rank scores that PlayerPartyExtension sums
 * over a party.
 */
using Data.Gen;

public static class PlayerCardExtension
{
    public static MstCardStatus GetMaster(this Data.Player.Card card)
    {
        return MasterData.Get<MstCardStatus>(card.CardId);
    }
    public static MstCardInfo GetInfo(this Data.Player.Card card)
    {
        return MasterData.Get<MstCardInfo>(card.CardId);
    }
    /// <summary>
    /// Returns null for any SkillLevel outside 1 to 4. Unlike the overload below, a skill id of 0
    /// is still looked up as "0".
    /// </summary>
    public static Data.Gen.MstSpecialSkill GetSkillInfo(this Data.Player.Card card)
    {
        MstCardInfo info = card.GetInfo();
        if (card.SkillLevel == 1)
        {
            uint skillId = info.mci_specialskill1_id;
            return MasterData.Get<MstSpecialSkill>(skillId.ToString());
        }
        else if (card.SkillLevel == 2)
        {
            return MasterData.Get<MstSpecialSkill>(info.mci_specialskill2_id.ToString());
        }
        else if (card.SkillLevel == 3)
        {
            return MasterData.Get<MstSpecialSkill>(info.mci_specialskill3_id.ToString());
        }
        else if (card.SkillLevel == 4)
        {
            return MasterData.Get<MstSpecialSkill>(info.mci_specialskill4_id.ToString());
        }
        return null;
    }
    /// <summary>
    /// A level outside 1 to 4 leaves skillId at 0, so both that case and a zero skill id return
    /// null.
    /// </summary>
    public static Data.Gen.MstSpecialSkill GetSkillInfo(this Data.Player.Card card, int level)
    {
        MstCardInfo info = card.GetInfo();

        uint skillId = 0;
        switch (level)
        {
            case 1:
                skillId = info.mci_specialskill1_id;
                break;
            case 2:
                skillId = info.mci_specialskill2_id;
                break;
            case 3:
                skillId = info.mci_specialskill3_id;
                break;
            case 4:
                skillId = info.mci_specialskill4_id;
                break;
        }
        if (skillId == 0)
        {
            return null;
        }
        return MasterData.Get<MstSpecialSkill>(skillId.ToString());
    }

    /// <summary>
    /// Grows a stat along two curves: from start at level 1 to max at mcs_maxlevel, then from max
    /// to limit at mcs_limitlevel. Each segment's progress fraction is raised to the power
    /// rate/1000, using float division, so a rate of 1500 gives an exponent of 1.5.
    /// </summary>
    public static uint MathStatus(this Data.Player.Card card, uint start, uint max, uint limit, uint maxrate, uint limitrate)
    {
        int base_level = 1;
        float rate_divider = 1000f;

        MstCardStatus status = card.GetMaster();

        // The end levels return the table values exactly. If both levels are equal, max wins
        // because it is checked first.
        if (card.Level == status.mcs_maxlevel)
        {
            return max;
        }
        if (card.Level == status.mcs_limitlevel)
        {
            return limit;
        }

        if (card.Level < status.mcs_maxlevel)
        {
            // Example: mcs_maxlevel 51 and Level 26 give (26-1)/(51-1) = 0.5. With maxrate 2000
            // the rate becomes 0.25, so start 100 and max 1100 give 100 + floor(1000 * 0.25) =
            // 350. The unsigned max - start expects max to be at least start.
            float rate = ((float)card.Level - (float)base_level) / ((float)status.mcs_maxlevel - base_level);
            rate = UnityEngine.Mathf.Pow(rate, maxrate / rate_divider);
            return (uint)(start + (uint)UnityEngine.Mathf.FloorToInt((float)(max - start) * rate));
        }
        else
        {
            // Example: maxlevel 50, limitlevel 70, Level 60 and limitrate 1000 give a rate of 0.5,
            // so max 1100 and limit 1500 give 1300. A Level above limitlevel pushes the rate above
            // 1 and the result above limit.
            float rate = ((float)card.Level - (float)status.mcs_maxlevel) / (float)(status.mcs_limitlevel - status.mcs_maxlevel);
            rate = UnityEngine.Mathf.Pow(rate, limitrate / rate_divider);
            return (uint)(max + (uint)UnityEngine.Mathf.FloorToInt((float)(limit - max) * rate));
        }
    }
    /// <summary>
    /// Each stat getter passes its own init, max, limit and two rate fields; MathStatus fetches the
    /// status row again to read the levels.
    /// </summary>
    public static uint GetAttack(this Data.Player.Card card)
    {
        MstCardStatus status = card.GetMaster();
        return card.MathStatus(status.mcs_init_attack, status.mcs_max_attack, status.mcs_limit_attack, status.mcs_max_attack_rate, status.mcs_limit_attack_rate);
    }
    public static uint GetDefense(this Data.Player.Card card)
    {
        MstCardStatus status = card.GetMaster();
        return card.MathStatus(status.mcs_init_defense, status.mcs_max_defense, status.mcs_limit_defense, status.mcs_max_defense_rate, status.mcs_limit_defense_rate);
    }
    public static uint GetRecover(this Data.Player.Card card)
    {
        MstCardStatus status = card.GetMaster();
        return card.MathStatus(status.mcs_init_recover, status.mcs_max_recover, status.mcs_limit_recover, status.mcs_max_recover_rate, status.mcs_limit_recover_rate);
    }
    public static uint GetHitpoint(this Data.Player.Card card)
    {
        MstCardStatus status = card.GetMaster();
        return card.MathStatus(status.mcs_init_hitpoint, status.mcs_max_hitpoint, status.mcs_limit_hitpoint, status.mcs_max_hitpoint_rate, status.mcs_limit_hitpoint_rate);
    }
    public static uint GetUnison(this Data.Player.Card card)
    {
        MstCardStatus status = card.GetMaster();
        return card.MathStatus(status.mcs_init_unison, status.mcs_max_unison, status.mcs_limit_unison, status.mcs_max_unison_rate, status.mcs_limit_unison_rate);
    }
    /// <summary>
    /// Falls as agility rises: agility 100 gives 1000 / 100 * 3000 = 30000, and agility 200 gives
    /// 15000.
    /// </summary>
    public static int GetSpeed(this Data.Player.Card card)
    {
        MstCardStatus status = card.GetMaster();
        return UnityEngine.Mathf.RoundToInt(1000f / status.mcs_agility * 3000f);
    }
    /// <summary>
    /// Example: hitpoint 2000, attack 500, defense 500, recover 250 and unison 250 each add 1.0,
    /// while speed 30000 adds 60.
    /// </summary>
    public static float GetRankScore(this Data.Player.Card card)
    {
        float hp = card.GetHitpoint() * 0.0005f;
        float attack = card.GetAttack() * 0.002f;
        float defense = card.GetDefense() * 0.002f;
        float recover = card.GetRecover() * 0.004f;
        float unison = card.GetUnison() * 0.004f;
        float speed = card.GetSpeed() * 0.002f;
        return hp + attack + defense + recover + unison + speed;
    }
    /// <summary>
    /// Multiplies only attack, defense and recover by rate, so a rate of 1 gives the same score as
    /// GetRankScore.
    /// </summary>
    public static float GetDopedRankScore(this Data.Player.Card card, float rate)
    {
        float hp = card.GetHitpoint() * 0.0005f;
        float attack = card.GetAttack() * 0.002f * rate;
        float defense = card.GetDefense() * 0.002f * rate;
        float recover = card.GetRecover() * 0.004f * rate;
        float unison = card.GetUnison() * 0.004f;
        float speed = card.GetSpeed() * 0.002f;
        return hp + attack + defense + recover + unison + speed;
    }
}
