/*
 * Fetches the player's base status in a session request with no form fields; the reply holds one
 * PlayerInfo.
 */
namespace WebAPI.Gen
{
    using System;

    public class GetPlayerData : GenAPI<GetPlayerData.GetPlayerDataResponse>
    {
        public GetPlayerData()
        {
            useSession = true;
            url = "/player/get_player_data.php";
        }

        public class GetPlayerDataResponse : SessionResponse
        {
            public PlayerInfo player_info { get; set; }
            /// <summary>
            /// Matches the PlayerInfo nested in GetMypageInfo except that invite_count is absent,
            /// so code moved between the two must not rely on that field. recovery_time is a
            /// DateTime, which is why System is imported.
            /// </summary>
            public class PlayerInfo
            {
                public string name { get; set; }
                public int level { get; set; }
                public int exp { get; set; }
                public int card_exp { get; set; }
                public int grade { get; set; }
                public int grade_point { get; set; }
                public int stones { get; set; }
                public int gold { get; set; }
                public int medal { get; set; }
                public int ap { get; set; }
                public int max_ap { get; set; }
                public DateTime recovery_time { get; set; }
                public int party_cost { get; set; }
                public int card_capacity { get; set; }
                public int friend_capacity { get; set; }
                public int birthday_regist_flag { get; set; }
                public string tutorial_status { get; set; }
            }
        }
    }
}
