/*
 * Builds a session request to /exchange/exchange_stone.php with an action type and a use count,
 * and reads back total_stones.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class ExchangeStone :GenAPI<ExchangeStone.ExchangeStoneResponse>
    {

        public ExchangeStone( int action_type, int use_count)
        {
            useSession = true;
            this.url = "/exchange/exchange_stone.php";
                this.AddFormField("action_type", action_type);
                this.AddFormField("use_count", use_count);

        }

        public class ExchangeStoneResponse:SessionResponse
        {

            public ExchangeStoneResponse():base(){
            }


            /// <summary>
            /// The count is named total_stones here but stones in BuyChargesStone's reply.
            /// </summary>
            public int total_stones { get; set; }
        }
    }
}
