/*
 * Declares the session call to /shop/get_shop_list.php, whose reply holds the products to display
 * as mNowBanner entries inside a HashResponse.
 */
using WebAPI;

namespace WebAPI.Gen
{
	public class GetShopList : GenAPI<GetShopList.GetShopListResponse>
	{
		public GetShopList()
		{
			this.useSession = true;
			this.url = "/shop/get_shop_list.php";
		}

		public class GetShopListResponse : SessionResponse
		{
			public HashResponse<mNowBanner> disp_list { get; set; }

			/// <summary>
			/// One product: its price and payment type, the item_id and item_num it carries, and
			/// its display name, text and image.
			/// </summary>
			public class mNowBanner
			{
				public int product_id { get; set; }

				public int payment_type { get; set; }

				public int item_id { get; set; }

				public int price { get; set; }

				public string product_name { get; set; }

				public string product_text { get; set; }

				public string product_image { get; set; }

				public int item_num { get; set; }
			}
		}
	}
}
