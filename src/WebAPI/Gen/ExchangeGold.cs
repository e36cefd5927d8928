/*
 * Builds a session request to /exchange/exchange_gold.php with three int fields and reads back
 * total_gold.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class ExchangeGold :GenAPI<ExchangeGold.ExchangeGoldResponse>
    {

        /// <summary>
        /// All three ints are always added, so defense_area_id is sent even when it is zero.
        /// </summary>
        public ExchangeGold( int do_type, int payment, int defense_area_id)
        {
            useSession = true;
            this.url = "/exchange/exchange_gold.php";
                this.AddFormField("do_type", do_type);
                this.AddFormField("payment", payment);
                this.AddFormField("defense_area_id", defense_area_id);

        }

        public class ExchangeGoldResponse:SessionResponse
        {

            public ExchangeGoldResponse():base(){
            }


            public int total_gold { get; set; }
        }
    }
}
