/*
 * Builds the request that starts a quest battle and declares the shape of its reply. The
 * constructor marks the call as session-bound, sets the relative path and queues seven form fields
 * from its arguments. The generic argument to GenAPI names BeginBattleResponse as the reply type,
 * and nothing in this class sends the request itself. The reply holds quest, area and type numbers
 * plus nested descriptions of enemies, stage, player, party, used items and supporter, several of
 * them wrapped in HashResponse.
 */
using System.Collections.Generic;
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class BeginBattle :GenAPI<BeginBattle.BeginBattleResponse>
    {

        /// <summary>
        /// Every argument becomes exactly one form field under the same name, in parameter order.
        /// No value is validated or defaulted here, so a zero, negative or null argument reaches
        /// AddFormField unchanged.
        /// </summary>
        public BeginBattle( int quest_id, int area_manager_id, int area_type, int defense_status, int party_id, int supporter_id, Dictionary<int,int> item_list)
        {
            // Session flag is set before any field is queued, and the reply type derives from
            // SessionResponse to match.
            useSession = true;
            // Only the path is set here; no host part appears in this class.
            this.url = "/quest/begin_battle.php";
                this.AddFormField("quest_id", quest_id);
                this.AddFormField("area_manager_id", area_manager_id);
                this.AddFormField("area_type", area_type);
                this.AddFormField("defense_status", defense_status);
                this.AddFormField("party_id", party_id);
                this.AddFormField("supporter_id", supporter_id);
                // item_list is the only argument that is not an int. The whole Dictionary<int,int>
                // is handed to AddFormField, so how its pairs are encoded depends on that method.
                this.AddFormField("item_list", item_list);

        }

        /// <summary>
        /// Every nested type is declared inside BeginBattleResponse. Names such as PlayerInfo,
        /// PartyInfo and UseItemInfo here are therefore distinct types from the same-named classes
        /// in BeginPvpBattle and EndBattle, and editing one does not change the others.
        /// </summary>
        public class BeginBattleResponse:SessionResponse
        {

            public BeginBattleResponse():base(){
            }


            public int quest_id { get; set; }
            public int area_manager_id { get; set; }
            public int area_type { get; set; }
            /// <summary>
            /// enemy_info and use_item_info are HashResponse-wrapped, while stage_info,
            /// player_info, party_info and supporter_info are single objects, so code reading them
            /// must handle the two kinds differently.
            /// </summary>
            public HashResponse<EnemyInfo> enemy_info { get; set; }
            public StageInfo stage_info { get; set; }
            public PlayerInfo player_info { get; set; }
            public PartyInfo party_info { get; set; }
            public HashResponse<UseItemInfo> use_item_info { get; set; }
            public SupporterInfo supporter_info { get; set; }

            /// <summary>
            /// Numeric stats, string motion and voice keys, and drop values sit side by side with
            /// no behaviour of their own.
            /// </summary>
            public class EnemyInfo{


                public EnemyInfo(){
                }

                public int enemy_id { get; set; }
                public string name { get; set; }
                public int level { get; set; }
                public int race { get; set; }
                public int attribute { get; set; }
                public int attack { get; set; }
                public int defense { get; set; }
                public int recover { get; set; }
                public int hitpoint { get; set; }
                public int agility { get; set; }
                public int vitality { get; set; }
                public int icon { get; set; }
                /// <summary>
                /// Attacks come as a HashResponse of AttackInfo, while the move attack is one
                /// MoveAttackInfo object.
                /// </summary>
                public HashResponse<AttackInfo> attack_info { get; set; }
                public MoveAttackInfo move_attack_info { get; set; }
                public string sortie_motion_key { get; set; }
                public string wait_motion_key { get; set; }
                public string charge_motion_key { get; set; }
                public string move_motion_key { get; set; }
                public string down_motion_key { get; set; }
                public string death_motion_key { get; set; }
                public string voice_key { get; set; }
                public int drop_item_rank { get; set; }
                public int drop_gold { get; set; }
                public int drop_card_exp { get; set; }
                public int sortie_wait_time { get; set; }

            }

            public class AttackInfo{


                public AttackInfo(){
                }

                public int attack_weight { get; set; }
                public int attack_rate { get; set; }
                public int attack_hit { get; set; }
                public int attack_attribute { get; set; }
                public int attack_flont1 { get; set; }
                public int attack_flont2 { get; set; }
                public int attack_side1 { get; set; }
                public int attack_side2 { get; set; }
                public int attack_behind1 { get; set; }
                public int attack_behind2 { get; set; }
                public int attack_change_rate { get; set; }
                public int attack_special_flag { get; set; }
                /// <summary>
                /// attack_special_info is a nested object held next to the int attack_special_flag.
                /// Nothing here ties the two together, so the object's presence is not checked
                /// against the flag.
                /// </summary>
                public AttackSpecialInfo attack_special_info { get; set; }
                public string attack_special_voice_key { get; set; }
                public string attack_motion_key { get; set; }

            }

            /// <summary>
            /// Four effect and parameter pairs sit in fixed numbered slots rather than a list, so a
            /// fifth effect would need new properties.
            /// </summary>
            public class AttackSpecialInfo{


                public AttackSpecialInfo(){
                }

                public string special_attack_name { get; set; }
                public int special_attack_wait_time { get; set; }
                public int special_attack_vitality { get; set; }
                public int special_attack_effect1 { get; set; }
                public int special_attack_effect_param1 { get; set; }
                public int special_attack_effect2 { get; set; }
                public int special_attack_effect_param2 { get; set; }
                public int special_attack_effect3 { get; set; }
                public int special_attack_effect_param3 { get; set; }
                public int special_attack_effect4 { get; set; }
                public int special_attack_effect_param4 { get; set; }

            }

            public class MoveAttackInfo{


                public MoveAttackInfo(){
                }

                public int move_attack_time { get; set; }
                public int move_attack_rate { get; set; }
                public int move_attack_move_distance { get; set; }

            }

            public class StageInfo{


                public StageInfo(){
                }

                public string name { get; set; }
                public int way { get; set; }
                public int start_point { get; set; }
                public int boss_flag { get; set; }
                public int lose_grade_point { get; set; }
                public string battle_background_img { get; set; }
                public int lose_ranking_point { get; set; }
                public string prologue_scenario_path { get; set; }
                public string epilogue_scenario_path { get; set; }
                /// <summary>
                /// field_effect nests one more level: FieldEffect holds an attribute and a
                /// HashResponse of EffectList entries.
                /// </summary>
                public FieldEffect field_effect { get; set; }

            }

            public class FieldEffect{


                public FieldEffect(){
                }

                public int attribute { get; set; }
                public HashResponse<EffectList> effect_list { get; set; }

            }

            /// <summary>
            /// Each entry pairs an effect with its parameter and up to two condition and parameter
            /// pairs, again in fixed numbered slots.
            /// </summary>
            public class EffectList{


                public EffectList(){
                }

                public string text { get; set; }
                public int effect { get; set; }
                public int effect_param { get; set; }
                public int cond1 { get; set; }
                public int cond1_param { get; set; }
                public int cond2 { get; set; }
                public int cond2_param { get; set; }

            }

            public class PlayerInfo{


                public PlayerInfo(){
                }

                public int ap { get; set; }
                /// <summary>
                /// recovery_time is typed System.DateTime, while SupporterInfo.last_login_date
                /// below is a plain string, so only the former arrives as a date value.
                /// </summary>
                public System.DateTime recovery_time { get; set; }
                public int grade_id { get; set; }
                public int grade_point { get; set; }

            }

            /// <summary>
            /// The party is one leader_id plus four fixed member_id slots. These match the
            /// party_id, leader_id and member_id1 to member_id4 values that EndBattle sends under
            /// confirm_params[party_info].
            /// </summary>
            public class PartyInfo{


                public PartyInfo(){
                }

                public int party_id { get; set; }
                public string party_name { get; set; }
                public int leader_id { get; set; }
                public int member_id1 { get; set; }
                public int member_id2 { get; set; }
                public int member_id3 { get; set; }
                public int member_id4 { get; set; }

            }

            /// <summary>
            /// Each use_item_info entry gives a used count and a total count. The same shape is
            /// declared again in BeginPvpBattle as a separate type.
            /// </summary>
            public class UseItemInfo{


                public UseItemInfo(){
                }

                public int use_item_count { get; set; }
                public int total_item_count { get; set; }

            }

            /// <summary>
            /// friend_flag and the other status values are ints rather than bool, and
            /// last_login_date is kept as a string.
            /// </summary>
            public class SupporterInfo{


                public SupporterInfo(){
                }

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
                public int point { get; set; }
                public int friend_flag { get; set; }

            }
        }
    }
}
