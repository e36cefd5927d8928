/*
 * Builds a session request to /shop/buy_charges_stone.php from four string arguments and reads
 * back a single stones count.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class BuyChargesStone :GenAPI<BuyChargesStone.BuyChargesStoneResponse>
    {

        /// <summary>
        /// All four arguments are strings handed straight to AddFormField; this class neither
        /// checks nor alters them.
        /// </summary>
        public BuyChargesStone( string product_id, string receipt, string signature, string transaction_id)
        {
            useSession = true;
            this.url = "/shop/buy_charges_stone.php";
                this.AddFormField("product_id", product_id);
                this.AddFormField("receipt", receipt);
                this.AddFormField("signature", signature);
                this.AddFormField("transaction_id", transaction_id);

        }

        public class BuyChargesStoneResponse:SessionResponse
        {

            public BuyChargesStoneResponse():base(){
            }


            /// <summary>
            /// stones is the only property this reply adds to SessionResponse.
            /// </summary>
            public int stones { get; set; }
        }
    }
}
