/*
 * Fetches the data for a PvP battle in a session request with no form fields. The reply pairs two
 * PlayerBattleInfo objects, one on player_battle_info and one on rival_battle_info. These come
 * with event info, battle settings, the player's before-and-after rank values, item use counts and
 * the battle time. PlayerBattleInfo, PvpParty and PartyInfo are declared once and used for both
 * sides, so a field added there applies to player and rival alike.
 */
namespace WebAPI.Gen
{
    using System;

    public class GetPvpTmpBattle : GenAPI<GetPvpTmpBattle.GetPvpTmpBattleResponse>
    {
        public GetPvpTmpBattle()
        {
            useSession = true;
            url = "/pvp/get_pvp_tmp_battle.php";
        }

        public class GetPvpTmpBattleResponse : SessionResponse
        {
            public PvpInfo pvp_info { get; set; }
            public BattleInfo battle_info { get; set; }
            public PlayerInfo player_info { get; set; }
            public PlayerBattleInfo player_battle_info { get; set; }
            /// <summary>
            /// Same type as player_battle_info; the two are told apart only by which property holds
            /// them.
            /// </summary>
            public PlayerBattleInfo rival_battle_info { get; set; }
            public HashResponse<UseItemInfo> use_item_info { get; set; }
            public DateTime battle_date { get; set; }
            public int rival_action_id { get; set; }
            /// <summary>
            /// use_pvp_item_info is a plain int, while use_item_info above is a HashResponse of
            /// UseItemInfo; they are separate properties.
            /// </summary>
            public int use_pvp_item_info { get; set; }
            public class PvpInfo
            {
                public int pvp_id { get; set; }
                public string pvp_title1 { get; set; }
                public string pvp_title2 { get; set; }
                public PvpAttributeBonus pvp_attribute_bonus { get; set; }
            }
            public class PvpAttributeBonus
            {
                public int attribute_type { get; set; }
                public int attribute_strong_effect { get; set; }
                public int attribute_weak_effect { get; set; }
                public string icon_path { get; set; }
            }
            public class BattleInfo
            {
                public string background { get; set; }
                public int time_limit { get; set; }
            }
            /// <summary>
            /// The pre_* fields sit next to rank and ranking_point, so a change can be found by
            /// subtraction. For example, pre_ranking_point 1200 and ranking_point 1230 give a
            /// change of 30.
            /// </summary>
            public class PlayerInfo
            {
                public int pvp_ap { get; set; }
                public DateTime next_recovery_date { get; set; }
                public int pre_grade_id { get; set; }
                public int pre_grade_point { get; set; }
                public int pre_rank { get; set; }
                public int pre_ranking_point { get; set; }
                public int rank { get; set; }
                public int ranking_point { get; set; }
            }
            public class PlayerBattleInfo
            {
                public int player_id { get; set; }
                public string player_name { get; set; }
                public int grade_id { get; set; }
                public int grade_point { get; set; }
                public int league_id { get; set; }
                public string league_name { get; set; }
                public int rank { get; set; }
                public int ranking_point { get; set; }
                public int perfect_win_count { get; set; }
                public int win_count { get; set; }
                public int lose_count { get; set; }
                public PvpParty pvp_party { get; set; }
            }
            /// <summary>
            /// Unlike the PvpParty in GetPvpRivalList, this one also carries party_lv.
            /// </summary>
            public class PvpParty
            {
                public string name { get; set; }
                public int party_lv { get; set; }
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
            /// <summary>
            /// Each entry holds two int counts, use_item_count and total_item_count.
            /// </summary>
            public class UseItemInfo
            {
                public int use_item_count { get; set; }
                public int total_item_count { get; set; }
            }
        }
    }
}
