/*
 * Fetches one page of PvP ranking rows for a given pvp_id and league_id; all four constructor
 * arguments are sent as form fields. offset and limit are passed through unchecked, so a caller
 * paging with limit 50 must compute the next offset itself, for example 0, then 50, then 100.
 * Alongside the rows, the reply gives the player's own user_rank, user_index and join_count.
 */
namespace WebAPI.Gen
{
    public class GetPvpRankingDataList : GenAPI<GetPvpRankingDataList.GetPvpRankingDataListResponse>
    {
        public GetPvpRankingDataList(int pvp_id, int league_id, int offset, int limit)
        {
            useSession = true;
            url = "/pvp/get_pvp_ranking_data_list.php";
            AddFormField("pvp_id", pvp_id);
            AddFormField("league_id", league_id);
            AddFormField("offset", offset);
            AddFormField("limit", limit);
        }

        public class GetPvpRankingDataListResponse : SessionResponse
        {
            public HashResponse<RankingInfo> ranking_info { get; set; }
            public int user_rank { get; set; }
            public int user_index { get; set; }
            public int join_count { get; set; }
            /// <summary>
            /// Each row carries rank and index as separate ints. It also holds the player's win and
            /// loss record and their leader card, flattened into leader_card_* fields rather than a
            /// nested object.
            /// </summary>
            public class RankingInfo
            {
                public string player_name { get; set; }
                public int player_level { get; set; }
                public int player_grade { get; set; }
                public string league_name { get; set; }
                public int pvp_win { get; set; }
                public int pvp_lose { get; set; }
                public int rank { get; set; }
                public int index { get; set; }
                public int point { get; set; }
                public string party_name { get; set; }
                public int leader_card_id { get; set; }
                public int leader_card_level { get; set; }
                public int leader_card_max_level { get; set; }
                public int leader_card_special_skill_level { get; set; }
                public int leader_card_exp { get; set; }
            }
        }
    }
}
