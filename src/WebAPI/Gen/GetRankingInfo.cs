/*
 * Fetches a slice of a ranking for the given uuid between start_rank and end_rank, also sending
 * last_uuid; all four constructor arguments go out as form fields. Its rows come back as a
 * List<RankingInfo>, the only reply among these request classes that uses List instead of
 * HashResponse, which is why System.Collections.Generic is imported. The reply also carries the
 * player's rank and index, a last_user_rank and last_user_index pair, join_count, and the
 * ranking's basic data.
 */
namespace WebAPI.Gen
{
    using System;
    using System.Collections.Generic;

    public class GetRankingInfo : GenAPI<GetRankingInfo.GetRankingInfoResponse>
    {
        /// <summary>
        /// Arguments are passed through without checks. A start_rank greater than end_rank, or a
        /// null uuid or last_uuid, reaches AddFormField as given.
        /// </summary>
        public GetRankingInfo(string uuid, int start_rank, int end_rank, string last_uuid)
        {
            useSession = true;
            url = "/ranking/get_ranking_info.php";
            AddFormField("uuid", uuid);
            AddFormField("start_rank", start_rank);
            AddFormField("end_rank", end_rank);
            AddFormField("last_uuid", last_uuid);
        }

        public class GetRankingInfoResponse : SessionResponse
        {
            public List<RankingInfo> ranking_info { get; set; }
            public int user_rank { get; set; }
            public int last_user_rank { get; set; }
            public int user_index { get; set; }
            public int last_user_index { get; set; }
            public int join_count { get; set; }
            public RankingBasicData ranking_basic_data { get; set; }
            /// <summary>
            /// last_login_date is a string here, not a DateTime, unlike the dates in
            /// RankingBasicData.
            /// </summary>
            public class RankingInfo
            {
                public int player_id { get; set; }
                public string player_name { get; set; }
                public int player_level { get; set; }
                public int player_grade { get; set; }
                public string last_login_date { get; set; }
                public int leader_card_id { get; set; }
                public int card_level { get; set; }
                public int card_max_level { get; set; }
                public int card_exp { get; set; }
                public int card_special_skill_level { get; set; }
                public int rank { get; set; }
                public int index { get; set; }
                public int point { get; set; }
            }
            /// <summary>
            /// start_date and end_date are DateTime values, which is why System is imported.
            /// </summary>
            public class RankingBasicData
            {
                public int ranking_id { get; set; }
                public string name { get; set; }
                public int category { get; set; }
                public DateTime start_date { get; set; }
                public DateTime end_date { get; set; }
            }
        }
    }
}
