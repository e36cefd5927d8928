/*
 * Builds the request that reports a finished pvp battle to /pvp/end_pvp_battle.php and declares
 * its reply. Three ids go as plain fields, and eight battle statistics go under battle_result[...]
 * keys, which PHP reads as one nested array. The reply carries an int vod and three result objects
 * for grade, ranking and points.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class EndPvpBattle :GenAPI<EndPvpBattle.EndPvpBattleResponse>
    {

        /// <summary>
        /// None of the eleven ints is checked here, and each is added under exactly one key.
        /// </summary>
        public EndPvpBattle( int rival_player_id, int pvp_id, int league_id, int time_left, int defeat_count, int down_count, int total_give_damage, int total_receive_damage, int combo_count, int max_damage, int use_bonds_point)
        {
            useSession = true;
            this.url = "/pvp/end_pvp_battle.php";
                this.AddFormField("rival_player_id", rival_player_id);
                this.AddFormField("pvp_id", pvp_id);
                this.AddFormField("league_id", league_id);
                // With time_left = 30, the key battle_result[time_left] carries 30, which a PHP
                // endpoint reads as battle_result['time_left'].
                this.AddFormField("battle_result[time_left]", time_left);
                this.AddFormField("battle_result[defeat_count]", defeat_count);
                this.AddFormField("battle_result[down_count]", down_count);
                this.AddFormField("battle_result[total_give_damage]", total_give_damage);
                this.AddFormField("battle_result[total_receive_damage]", total_receive_damage);
                this.AddFormField("battle_result[combo_count]", combo_count);
                this.AddFormField("battle_result[max_damage]", max_damage);
                this.AddFormField("battle_result[use_bonds_point]", use_bonds_point);

        }

        public class EndPvpBattleResponse:SessionResponse
        {

            public EndPvpBattleResponse():base(){
            }


            public int vod { get; set; }
            public GradeResult grade_result { get; set; }
            public RankingResult ranking_result { get; set; }
            public PointResult point_result { get; set; }

            /// <summary>
            /// Previous and new grade values arrive together in one object.
            /// </summary>
            public class GradeResult{


                public GradeResult(){
                }

                public int pre_grade_id { get; set; }
                public int pre_grade_point { get; set; }
                public int new_grade_id { get; set; }
                public int total_grade_point { get; set; }
                public int next_grade_point { get; set; }

            }

            public class RankingResult{


                public RankingResult(){
                }

                public int new_rank { get; set; }
                public int new_ranking_point { get; set; }

            }

            public class PointResult{


                public PointResult(){
                }

                public int base_point { get; set; }
                public int defeat_count { get; set; }
                public int down_count { get; set; }
                /// <summary>
                /// The four bonus fields are float while base_point and change_point are int. No
                /// conversion or rounding between them happens in this class.
                /// </summary>
                public float grade_bonus { get; set; }
                public float rank_bonus { get; set; }
                public float league_bonus { get; set; }
                public float campaign_bonus { get; set; }
                public int change_point { get; set; }

            }
        }
    }
}
