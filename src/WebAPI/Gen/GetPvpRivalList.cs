/*
 * Fetches candidate PvP rivals with no form fields, split into three HashResponse lists named
 * upper, lower and same. All three share the RivalList entry type. Each rival carries league,
 * grade, record and rank data, plus a nested PvpParty whose PartyInfo slots match the shape used
 * in the other PvP replies.
 */
namespace WebAPI.Gen
{
    public class GetPvpRivalList : GenAPI<GetPvpRivalList.GetPvpRivalListResponse>
    {
        public GetPvpRivalList()
        {
            useSession = true;
            url = "/pvp/get_pvp_rival_list.php";
        }

        public class GetPvpRivalListResponse : SessionResponse
        {
            public HashResponse<RivalList> upper_rival_list { get; set; }
            public HashResponse<RivalList> lower_rival_list { get; set; }
            public HashResponse<RivalList> same_rival_list { get; set; }
            /// <summary>
            /// All three lists use this one type, so code that merges or sorts them can treat
            /// entries alike. Which list a rival came from is not stored on the entry itself.
            /// </summary>
            public class RivalList
            {
                public int player_id { get; set; }
                public string player_name { get; set; }
                public int pvp_id { get; set; }
                public int league_id { get; set; }
                public string league_name { get; set; }
                public int grade_id { get; set; }
                public int grade_point { get; set; }
                public int perfect_win_count { get; set; }
                public int win_count { get; set; }
                public int lose_count { get; set; }
                public int rank { get; set; }
                public int ranking_point { get; set; }
                public PvpParty pvp_party { get; set; }
            }
            /// <summary>
            /// Unlike the PvpParty in GetPvpTmpBattle, this one has no party_lv.
            /// </summary>
            public class PvpParty
            {
                public string name { get; set; }
                public HashResponse<PartyInfo> party_info { get; set; }
            }
            public class PartyInfo
            {
                public int position_id { get; set; }
                public int p_card_id { get; set; }
                public int card_id { get; set; }
                public int card_level { get; set; }
                public int card_max_level { get; set; }
                public int card_exp { get; set; }
                public int card_special_skill { get; set; }
                public int leader { get; set; }
            }
        }
    }
}
