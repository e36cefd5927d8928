/*
 * Fetches the PvP mypage data in a session request with no form fields. The reply nests one
 * MypageData holding current counters, total and all-time best values, the player's PvP party, an
 * attribute bonus, a campaign, league border lines and league change info. Nested types are
 * declared flat inside the response class, not inside MypageData, so they are referenced as
 * GetPvpMypageDataResponse.PvpParty and so on. Border lines nest two levels of HashResponse: each
 * LeagueBorderLine has a rank and its own HashResponse of Option entries.
 */
namespace WebAPI.Gen
{
    using System;

    public class GetPvpMypageData : GenAPI<GetPvpMypageData.GetPvpMypageDataResponse>
    {
        public GetPvpMypageData()
        {
            useSession = true;
            url = "/pvp/get_pvp_mypage_data.php";
        }

        public class GetPvpMypageDataResponse : SessionResponse
        {
            public MypageData mypage_data { get; set; }
            /// <summary>
            /// Per-period counts such as win_count and lose_count sit beside total_* and
            /// alltime_best_* fields. These are separate properties with no link between them, so
            /// code that shows records must pick the intended set.
            /// </summary>
            public class MypageData
            {
                public int player_id { get; set; }
                public int pvp_ap { get; set; }
                public DateTime next_recovery_date { get; set; }
                public int grade_id { get; set; }
                public int grade_point { get; set; }
                public int pvp_id { get; set; }
                public string pvp_title1 { get; set; }
                public string pvp_title2 { get; set; }
                public string pvp_title_img { get; set; }
                public DateTime start_date { get; set; }
                public DateTime end_date { get; set; }
                public int league_id { get; set; }
                public string league_name { get; set; }
                public int rank { get; set; }
                public int ranking_point { get; set; }
                public int ranking_join_count { get; set; }
                public int perfect_win_count { get; set; }
                public int win_count { get; set; }
                public int lose_count { get; set; }
                public int defeat_count { get; set; }
                public int win_streak { get; set; }
                public int best_win_streak { get; set; }
                public int item_use_count { get; set; }
                public int item_use_cost { get; set; }
                public int total_perfect_win_count { get; set; }
                public int total_win_count { get; set; }
                public int total_lose_count { get; set; }
                public int total_defeat_count { get; set; }
                public int alltime_best_league { get; set; }
                public string alltime_best_league_name { get; set; }
                public int alltime_best_rank { get; set; }
                public int alltime_best_win_streak { get; set; }
                public int first_access_flg { get; set; }
                /// <summary>
                /// pvp_party holds a party name and a HashResponse of PartyInfo slots. The leader
                /// is marked by the int leader field on a slot, not by a separate leader id as in
                /// the non-PvP PartyInfo types.
                /// </summary>
                public PvpParty pvp_party { get; set; }
                public int pvp_status { get; set; }
                public int pvp_join_flg { get; set; }
                public PvpAttributeBonus pvp_attribute_bonus { get; set; }
                public PvpCampaignInfo pvp_campaign_info { get; set; }
                public HashResponse<LeagueBorderLine> league_border_line { get; set; }
                public LeagueChangeInfo league_change_info { get; set; }
            }
            public class PvpParty
            {
                public HashResponse<PartyInfo> party_info { get; set; }
                public string name { get; set; }
            }
            /// <summary>
            /// Each slot carries position_id, p_card_id and card_id as separate ints. The same
            /// shape is repeated as distinct types in GetPvpParty, GetPvpRivalList and
            /// GetPvpTmpBattle.
            /// </summary>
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
            public class PvpAttributeBonus
            {
                public int attribute_type { get; set; }
                public int attribute_strong_effect { get; set; }
                public int attribute_weak_effect { get; set; }
                public string icon_path { get; set; }
            }
            /// <summary>
            /// Campaign start_date and end_date are DateTime values like the season dates on
            /// MypageData; value and description are kept as they arrive.
            /// </summary>
            public class PvpCampaignInfo
            {
                public int campaign_id { get; set; }
                public int value { get; set; }
                public string description { get; set; }
                public DateTime start_date { get; set; }
                public DateTime end_date { get; set; }
            }
            /// <summary>
            /// Each border line pairs one rank with any number of Option entries, each giving its
            /// own type and param ints.
            /// </summary>
            public class LeagueBorderLine
            {
                public int rank { get; set; }
                public HashResponse<Option> option { get; set; }
            }
            public class Option
            {
                public int type { get; set; }
                public int param { get; set; }
            }
            /// <summary>
            /// change_flag is an int, not a bool; league_id and league_name sit alongside it in the
            /// same object.
            /// </summary>
            public class LeagueChangeInfo
            {
                public int change_flag { get; set; }
                public int league_id { get; set; }
                public string league_name { get; set; }
            }
        }
    }
}
