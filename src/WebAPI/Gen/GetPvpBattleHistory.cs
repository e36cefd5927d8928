/*
 * Fetches the PvP battle history with no form fields. Each entry in the HashResponse is a
 * BattleHistoryList with a player id, an int status, the battle time and the league, plus nested
 * PlayerInfo and LeaderInfo objects. Only battle_date is a DateTime, which is why System is
 * imported.
 */
namespace WebAPI.Gen
{
    using System;

    public class GetPvpBattleHistory : GenAPI<GetPvpBattleHistory.GetPvpBattleHistoryResponse>
    {
        public GetPvpBattleHistory()
        {
            useSession = true;
            url = "/pvp/get_pvp_battle_history.php";
        }

        public class GetPvpBattleHistoryResponse : SessionResponse
        {
            public HashResponse<BattleHistoryList> battle_history_list { get; set; }
            public class BattleHistoryList
            {
                public int player_id { get; set; }
                public int status { get; set; }
                public DateTime battle_date { get; set; }
                public int league_id { get; set; }
                public string league_name { get; set; }
                public PlayerInfo player_info { get; set; }
                public LeaderInfo leader_info { get; set; }
                /// <summary>
                /// This PlayerInfo is local to a history entry and differs from the other
                /// PlayerInfo types in this namespace. It carries PvP record counts, grade and rank
                /// fields, and the party name and level.
                /// </summary>
                public class PlayerInfo
                {
                    public string player_name { get; set; }
                    public int grade_id { get; set; }
                    public int grade_point { get; set; }
                    public int rank { get; set; }
                    public int ranking_point { get; set; }
                    public int win_count { get; set; }
                    public int perfect_win_count { get; set; }
                    public int lose_count { get; set; }
                    public string party_name { get; set; }
                    public int party_lv { get; set; }
                }
                /// <summary>
                /// Leader card data here uses short names such as sp_skill_lv, where other replies
                /// use card_special_skill or leader_card_special_skill_level. Mapping between them
                /// has to pair the fields by hand.
                /// </summary>
                public class LeaderInfo
                {
                    public int card_id { get; set; }
                    public int level { get; set; }
                    public int max_level { get; set; }
                    public int exp { get; set; }
                    public int sp_skill_lv { get; set; }
                }
            }
        }
    }
}
