/*
 * Builds a session request to /shop/buy_product.php with one int product_id and reads back gold
 * and stone totals plus a result item list.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class BuyProduct :GenAPI<BuyProduct.BuyProductResponse>
    {

        public BuyProduct( int product_id)
        {
            useSession = true;
            this.url = "/shop/buy_product.php";
                this.AddFormField("product_id", product_id);

        }

        public class BuyProductResponse:SessionResponse
        {

            public BuyProductResponse():base(){
            }


            public int total_gold { get; set; }
            public int total_stone { get; set; }
            /// <summary>
            /// result_item_list is a HashResponse of plain ints rather than of a nested class.
            /// </summary>
            public HashResponse<int> result_item_list { get; set; }
        }
    }
}
