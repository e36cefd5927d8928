/*
 * Builds the request that reports a finished quest battle to /quest/end_battle.php and declares
 * its detailed reply. Four plain fields identify the quest and area. The other twelve go under
 * bracketed keys that begin with confirm_params, with the party ids nested one level further under
 * party_info, which PHP parses into nested arrays. The reply reports player and party progress,
 * dropped cards and items, point and event totals, reward tiers, support points and a completion
 * reward, with the lists wrapped in HashResponse.
 */
using System.Collections.Generic;
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class EndBattle :GenAPI<EndBattle.EndBattleResponse>
    {

        /// <summary>
        /// None of the sixteen arguments is validated here. The party arrives as five separate ints
        /// rather than an object, and each is bound to its own key, so swapping two member
        /// arguments swaps them in the request.
        /// </summary>
        public EndBattle( int quest_id, int area_manager_id, int area_type, int invasion_distanse, int time, int max_damage, int use_bonds_point, int combo_count, int support_count, int party_id, int leader_id, int member_id1, int member_id2, int member_id3, int member_id4, Dictionary<int,int> enemy_info)
        {
            useSession = true;
            this.url = "/quest/end_battle.php";
                this.AddFormField("quest_id", quest_id);
                this.AddFormField("area_manager_id", area_manager_id);
                this.AddFormField("area_type", area_type);
                // The key string, not the parameter name, is what the endpoint receives; here both
                // read invasion_distanse.
                this.AddFormField("invasion_distanse", invasion_distanse);
                // Bracketed keys follow PHP form-array syntax. With time = 120, the key
                // confirm_params[time] carries 120, which a PHP script reads as
                // confirm_params['time'].
                this.AddFormField("confirm_params[time]", time);
                this.AddFormField("confirm_params[max_damage]", max_damage);
                this.AddFormField("confirm_params[use_bonds_point]", use_bonds_point);
                this.AddFormField("confirm_params[combo_count]", combo_count);
                this.AddFormField("confirm_params[support_count]", support_count);
                // A second bracket level groups these five ids under confirm_params[party_info].
                this.AddFormField("confirm_params[party_info][party_id]", party_id);
                this.AddFormField("confirm_params[party_info][leader_id]", leader_id);
                this.AddFormField("confirm_params[party_info][member_id1]", member_id1);
                this.AddFormField("confirm_params[party_info][member_id2]", member_id2);
                this.AddFormField("confirm_params[party_info][member_id3]", member_id3);
                this.AddFormField("confirm_params[party_info][member_id4]", member_id4);
                // The whole enemy dictionary is added under one bracketed key; how its pairs
                // expand depends on AddFormField.
                this.AddFormField("confirm_params[enemy_info]", enemy_info);

        }

        public class EndBattleResponse:SessionResponse
        {

            public EndBattleResponse():base(){
            }


            /// <summary>
            /// Player, party, point, event point, support and completion results are single
            /// objects, while the drop card list, the drop item list and reward_value_info are
            /// HashResponse-wrapped.
            /// </summary>
            public ResultPlayerInfo result_player_info { get; set; }
            public ResultPartyInfo result_party_info { get; set; }
            public HashResponse<ResultDropCardList> result_drop_card_list { get; set; }
            public HashResponse<ResultDropItemList> result_drop_item_list { get; set; }
            public ResultPointInfo result_point_info { get; set; }
            public ResultEventPointInfo result_event_point_info { get; set; }
            /// <summary>
            /// result_value is a bare int held alongside the nested results.
            /// </summary>
            public int result_value { get; set; }
            public HashResponse<RewardValueInfo> reward_value_info { get; set; }
            public ResultSupportInfo result_support_info { get; set; }
            public ResultCompRewardInfo result_comp_reward_info { get; set; }

            public class ResultPlayerInfo{


                public ResultPlayerInfo(){
                }

                public int exp { get; set; }
                public int total_exp { get; set; }
                public int next_level_exp { get; set; }
                public int card_exp { get; set; }
                public int total_card_exp { get; set; }
                public int gold { get; set; }
                public int total_gold { get; set; }
                /// <summary>
                /// level_up_info and grade_level_up_info are nested objects that sit next to the
                /// plain exp, gold and grade point counters.
                /// </summary>
                public LevelUpInfo level_up_info { get; set; }
                public int grade_point { get; set; }
                public int total_grade_point { get; set; }
                public int next_grade_point { get; set; }
                public GradeLevelUpInfo grade_level_up_info { get; set; }

            }

            public class LevelUpInfo{


                public LevelUpInfo(){
                }

                public int new_level { get; set; }
                public int new_ap { get; set; }
                public int new_max_ap { get; set; }
                public int new_party_cost { get; set; }
                /// <summary>
                /// recovery_time is a DateTime, like BeginBattleResponse.PlayerInfo.recovery_time.
                /// </summary>
                public System.DateTime recovery_time { get; set; }

            }

            public class GradeLevelUpInfo{


                public GradeLevelUpInfo(){
                }

                public int new_grade_id { get; set; }

            }

            public class ResultPartyInfo{


                public ResultPartyInfo(){
                }

                public int party_exp { get; set; }
                /// <summary>
                /// party_exp is one value for the party, and party_info holds a level and total_exp
                /// per entry.
                /// </summary>
                public HashResponse<PartyInfo> party_info { get; set; }

            }

            /// <summary>
            /// This PartyInfo has only level and total_exp and is a different type from
            /// BeginBattleResponse.PartyInfo.
            /// </summary>
            public class PartyInfo{


                public PartyInfo(){
                }

                public int level { get; set; }
                public int total_exp { get; set; }

            }

            public class ResultDropCardList{


                public ResultDropCardList(){
                }

                public int card_id { get; set; }
                public int mt_card_id { get; set; }
                public int exp { get; set; }
                public int level { get; set; }
                public int max_level { get; set; }
                public int special_skill_level { get; set; }
                public int protect_flag { get; set; }
                /// <summary>
                /// new_flag and protect_flag are ints rather than bool.
                /// </summary>
                public int new_flag { get; set; }

            }

            public class ResultDropItemList{


                public ResultDropItemList(){
                }

                public int drop_item_category { get; set; }
                public int drop_item_id { get; set; }
                public int drop_item_count { get; set; }

            }

            public class ResultPointInfo{


                public ResultPointInfo(){
                }

                public int grade_point { get; set; }
                public int defense_point { get; set; }
                public int event_point { get; set; }

            }

            public class ResultEventPointInfo{


                public ResultEventPointInfo(){
                }

                public int event_type { get; set; }
                public int event_point { get; set; }
                public int total_event_point { get; set; }

            }

            /// <summary>
            /// Rewards are two levels deep: each entry has a cond, a get_flag and its own
            /// HashResponse of RewardInfo items, each given as category, id and num.
            /// </summary>
            public class RewardValueInfo{


                public RewardValueInfo(){
                }

                public int cond { get; set; }
                public int get_flag { get; set; }
                public HashResponse<RewardInfo> reward_info { get; set; }

            }

            public class RewardInfo{


                public RewardInfo(){
                }

                public int category { get; set; }
                public int id { get; set; }
                public int num { get; set; }

            }

            public class ResultSupportInfo{


                public ResultSupportInfo(){
                }

                public int support_point { get; set; }
                public int total_card_exp { get; set; }

            }

            /// <summary>
            /// Two strings and an int, with no item list of its own.
            /// </summary>
            public class ResultCompRewardInfo{


                public ResultCompRewardInfo(){
                }

                public string area_prefecture { get; set; }
                public string description { get; set; }
                public int difficulity { get; set; }

            }
        }
    }
}
