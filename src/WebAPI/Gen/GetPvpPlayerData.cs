/*
 * Fetches a flat summary of the player's PvP state with no form fields: PvP ap and a recovery
 * DateTime, title, league, grade, rank, and total wins and losses. It carries a single pvp_title,
 * where GetPvpMypageData has pvp_title1 and pvp_title2.
 */
namespace WebAPI.Gen
{
    using System;

    public class GetPvpPlayerData : GenAPI<GetPvpPlayerData.GetPvpPlayerDataResponse>
    {
        public GetPvpPlayerData()
        {
            useSession = true;
            url = "/pvp/get_pvp_player_data.php";
        }

        public class GetPvpPlayerDataResponse : SessionResponse
        {
            public int pvp_ap { get; set; }
            public DateTime next_recovery_data { get; set; }
            public string pvp_title { get; set; }
            public string pvp_title_img { get; set; }
            public int league_id { get; set; }
            public string league_name { get; set; }
            public int grade_id { get; set; }
            public int grade_point { get; set; }
            public int rank { get; set; }
            public int ranking_point { get; set; }
            public int total_win_count { get; set; }
            public int total_lose_count { get; set; }
        }
    }
}
