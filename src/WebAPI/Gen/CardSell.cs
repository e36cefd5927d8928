/*
 * Builds a session request to /card/card_sell.php with an int[] of card ids and a sell price. It
 * reads back a List<int> of card ids and a gold total.
 */
using System.Collections.Generic;
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CardSell :GenAPI<CardSell.CardSellResponse>
    {

        /// <summary>
        /// sell_price is sent as the caller supplies it; this class does not derive it from the
        /// cards in sell_card_list.
        /// </summary>
        public CardSell( int[] sell_card_list, int sell_price)
        {
            useSession = true;
            this.url = "/card/card_sell.php";
                this.AddFormField("sell_card_list", sell_card_list);
                this.AddFormField("sell_price", sell_price);

        }

        public class CardSellResponse:SessionResponse
        {

            public CardSellResponse():base(){
            }


            public List<int> result_sell_card_list { get; set; }
            public int total_gold { get; set; }
        }
    }
}
