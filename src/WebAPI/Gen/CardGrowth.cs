/*
 * Builds a session request to /card/card_growth.php carrying a card id, a level and an amount of
 * card exp. It reads back a HashResponse of card data and a total_card_exp value.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CardGrowth :GenAPI<CardGrowth.CardGrowthResponse>
    {

        public CardGrowth( int card_id, int card_level, int use_card_exp)
        {
            useSession = true;
            this.url = "/card/card_growth.php";
                this.AddFormField("card_id", card_id);
                this.AddFormField("card_level", card_level);
                this.AddFormField("use_card_exp", use_card_exp);

        }

        public class CardGrowthResponse:SessionResponse
        {

            public CardGrowthResponse():base(){
            }


            /// <summary>
            /// This ResultCardData is wrapped in HashResponse, while CardLimitBreak's reply holds a
            /// single ResultCardData. The two nested classes are separate types, and this one has
            /// no card_id property.
            /// </summary>
            public HashResponse<ResultCardData> result_card_data { get; set; }
            public int total_card_exp { get; set; }

            public class ResultCardData{


                public ResultCardData(){
                }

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
