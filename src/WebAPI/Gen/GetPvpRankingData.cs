/*
 * Fetches ranking header data for the pvp_id passed in, sent as the only form field. The reply
 * holds two title strings, the player's rank and a HashResponse of leagues. Each LeagueList entry
 * has a league name and two int markers, affiliation and active.
 */
namespace WebAPI.Gen
{
    public class GetPvpRankingData : GenAPI<GetPvpRankingData.GetPvpRankingDataResponse>
    {
        public GetPvpRankingData(int pvp_id)
        {
            useSession = true;
            url = "/pvp/get_pvp_ranking_data.php";
            AddFormField("pvp_id", pvp_id);
        }

        public class GetPvpRankingDataResponse : SessionResponse
        {
            public string pvp_title1 { get; set; }
            public string pvp_title2 { get; set; }
            public int player_rank { get; set; }
            public HashResponse<LeagueList> league_list { get; set; }
            public class LeagueList
            {
                public string league_name { get; set; }
                public int affiliation { get; set; }
                public int active { get; set; }
            }
        }
    }
}
