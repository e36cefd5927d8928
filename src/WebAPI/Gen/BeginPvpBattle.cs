/*
 * Builds the request that starts a player-versus-player battle at /pvp/begin_pvp_battle.php and
 * declares its reply. The constructor enables the session and queues five form fields, one of them
 * a Dictionary<int,int> item list. The reply bundles pvp settings, battle limits, the player's
 * standing, a PlayerBattleInfo for each side, per-item usage counts and a battle date.
 */
using System.Collections.Generic;
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class BeginPvpBattle :GenAPI<BeginPvpBattle.BeginPvpBattleResponse>
    {

        /// <summary>
        /// Arguments map one to one onto same-named form fields. use_sp_item_flg is an int rather
        /// than a bool, so whatever integer the caller passes is sent.
        /// </summary>
        public BeginPvpBattle( int player_party_lv, int rival_player_id, int rival_party_lv, Dictionary<int,int> use_item_list, int use_sp_item_flg)
        {
            useSession = true;
            this.url = "/pvp/begin_pvp_battle.php";
                this.AddFormField("player_party_lv", player_party_lv);
                this.AddFormField("rival_player_id", rival_player_id);
                this.AddFormField("rival_party_lv", rival_party_lv);
                // Here the item dictionary goes out under use_item_list, whereas BeginBattle sends
                // its dictionary under item_list.
                this.AddFormField("use_item_list", use_item_list);
                this.AddFormField("use_sp_item_flg", use_sp_item_flg);

        }

        public class BeginPvpBattleResponse:SessionResponse
        {

            public BeginPvpBattleResponse():base(){
            }


            public PvpInfo pvp_info { get; set; }
            public BattleInfo battle_info { get; set; }
            public PlayerInfo player_info { get; set; }
            /// <summary>
            /// player_battle_info and rival_battle_info share the PlayerBattleInfo type, so the
            /// same fields describe both sides.
            /// </summary>
            public PlayerBattleInfo player_battle_info { get; set; }
            public PlayerBattleInfo rival_battle_info { get; set; }
            public HashResponse<UseItemInfo> use_item_info { get; set; }
            /// <summary>
            /// battle_date is a System.DateTime at the top level of the reply, not inside
            /// battle_info.
            /// </summary>
            public System.DateTime battle_date { get; set; }
            public int rival_action_id { get; set; }
            /// <summary>
            /// use_pvp_item_info is a single int, unlike use_item_info, which is a HashResponse of
            /// counts.
            /// </summary>
            public int use_pvp_item_info { get; set; }

            public class PvpInfo{


                public PvpInfo(){
                }

                public int pvp_id { get; set; }
                public string pvp_title1 { get; set; }
                public string pvp_title2 { get; set; }
                public PvpAttributeBonus pvp_attribute_bonus { get; set; }

            }

            public class PvpAttributeBonus{


                public PvpAttributeBonus(){
                }

                public int attribute_type { get; set; }
                public int attribute_strong_effect { get; set; }
                public int attribute_weak_effect { get; set; }
                public string icon_path { get; set; }

            }

            public class BattleInfo{


                public BattleInfo(){
                }

                public string background { get; set; }
                public int time_limit { get; set; }

            }

            /// <summary>
            /// This PlayerInfo is nested in BeginPvpBattleResponse and is unrelated to
            /// BeginBattleResponse.PlayerInfo. The pre_ fields sit beside rank and ranking_point,
            /// so a before and after pair arrives in one object.
            /// </summary>
            public class PlayerInfo{


                public PlayerInfo(){
                }

                public int pvp_ap { get; set; }
                public System.DateTime next_recovery_date { get; set; }
                public int pre_grade_id { get; set; }
                public int pre_grade_point { get; set; }
                public int pre_rank { get; set; }
                public int pre_ranking_point { get; set; }
                public int rank { get; set; }
                public int ranking_point { get; set; }

            }

            public class PlayerBattleInfo{


                public PlayerBattleInfo(){
                }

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
            /// Members arrive as a HashResponse&lt;PartyInfo&gt;, unlike
            /// BeginBattleResponse.PartyInfo with its fixed member_id slots.
            /// </summary>
            public class PvpParty{


                public PvpParty(){
                }

                public string name { get; set; }
                public int party_lv { get; set; }
                public HashResponse<PartyInfo> party_info { get; set; }

            }

            public class PartyInfo{


                public PartyInfo(){
                }

                /// <summary>
                /// Each entry carries both p_card_id and card_id, with a position_id and an int
                /// leader value.
                /// </summary>
                public int position_id { get; set; }
                public int p_card_id { get; set; }
                public int card_id { get; set; }
                public int card_level { get; set; }
                public int card_max_level { get; set; }
                public int card_exp { get; set; }
                public int card_special_skill { get; set; }
                public int leader { get; set; }

            }

            public class UseItemInfo{


                public UseItemInfo(){
                }

                public int use_item_count { get; set; }
                public int total_item_count { get; set; }

            }
        }
    }
}
