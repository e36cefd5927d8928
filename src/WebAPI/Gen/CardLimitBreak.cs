/*
 * Builds a session request to /card/card_limit_break.php naming a target card, an int[] of
 * material cards and a gold amount. It reads back the resulting card, a material list, a gold
 * total and two level differences.
 */
using System.Collections.Generic;
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CardLimitBreak :GenAPI<CardLimitBreak.CardLimitBreakResponse>
    {

        /// <summary>
        /// material_card_list is passed as an array and use_gold as an int. An empty or null array
        /// reaches AddFormField unchanged.
        /// </summary>
        public CardLimitBreak( int target_card_id, int[] material_card_list, int use_gold)
        {
            useSession = true;
            this.url = "/card/card_limit_break.php";
                this.AddFormField("target_card_id", target_card_id);
                this.AddFormField("material_card_list", material_card_list);
                this.AddFormField("use_gold", use_gold);

        }

        public class CardLimitBreakResponse:SessionResponse
        {

            public CardLimitBreakResponse():base(){
            }


            public ResultCardData result_card_data { get; set; }
            /// <summary>
            /// The material list comes back as List&lt;int&gt; rather than HashResponse, so
            /// ordinary list operations apply to it.
            /// </summary>
            public List<int> result_material_card_list { get; set; }
            public int total_gold { get; set; }
            /// <summary>
            /// diff_max_level and diff_special_skill_level arrive as separate fields, next to
            /// result_card_data's own max_level and special_skill_level.
            /// </summary>
            public int diff_max_level { get; set; }
            public int diff_special_skill_level { get; set; }

            public class ResultCardData{


                public ResultCardData(){
                }

                public int card_id { get; set; }
                public int mt_card_id { get; set; }
                public int exp { get; set; }
                public int level { get; set; }
                public int max_level { get; set; }
                public int special_skill_level { get; set; }
                public int protect_flag { get; set; }

            }
        }
    }
}
