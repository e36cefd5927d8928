/*
 * Resolves a party's five slot ids to cards through PlayerData.Card. The rank methods then sum
 * per-card figures over the non-null members.
 */
using System.Collections.Generic;
using System.Linq;

public static class PlayerPartyExtension
{
    /// <summary>
    /// Always returns five entries in slot order with the leader first. A slot id of 0 becomes null
    /// instead of being dropped, so each index still matches its slot.
    /// </summary>
    public static List<Data.Player.Card> GetMembers(this Data.Player.Party party)
    {
        return new List<Data.Player.Card>
        {
            (party.Leader != 0) ? PlayerData.Card[party.Leader] : null,
            (party.Member1 != 0) ? PlayerData.Card[party.Member1] : null,
            (party.Member2 != 0) ? PlayerData.Card[party.Member2] : null,
            (party.Member3 != 0) ? PlayerData.Card[party.Member3] : null,
            (party.Member4 != 0) ? PlayerData.Card[party.Member4] : null,
        };
    }
    /// <summary>
    /// Rounds once, after summing the float scores of all cards.
    /// </summary>
    public static int GetRank(this Data.Player.Party party)
    {
        var members = party.GetMembers();
        float score = members.Where(x => x != null).Sum(x => x.GetRankScore());
        return UnityEngine.Mathf.RoundToInt(score);
    }
    public static int GetDopedRank(this Data.Player.Party party, float rate)
    {
        var members = party.GetMembers();
        float score = members.Where(x => x != null).Sum(x => x.GetDopedRankScore(rate));
        return UnityEngine.Mathf.RoundToInt(score);
    }
    public static string GetUnisonRank(this Data.Player.Party party)
    {
        var members = party.GetMembers();
        int totalUnison = (int)members.Where(x => x != null).Sum(x => (int)x.GetUnison());
        // Picks the rank with the highest mbur_need_point not above the total. With thresholds 0,
        // 500 and 1000 and a total of 750, the 500 row wins. If no row matches, the result is an
        // empty string.
        var result = MasterData.All<Data.Gen.MstBattleUnisonRank>().OrderByDescending(x => x.mbur_need_point).FirstOrDefault(x => totalUnison >= (long)x.mbur_need_point);
        return result != null ? result.mbur_name : string.Empty;
    }
}
