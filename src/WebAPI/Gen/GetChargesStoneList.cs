using System;
using WebAPI;

namespace WebAPI.Gen
{
	/// <summary>
	/// Session-bound call for the stones on sale for real money. The server refuses it with 91701
	/// until the player's birthday is registered (BirthdayRegistration).
	/// </summary>
	public class GetChargesStoneList : GenAPI<GetChargesStoneList.GetChargesStoneListResponse>
	{
		public GetChargesStoneList()
		{
			this.useSession = true;
			this.url = "/shop/get_charges_stone_list.php";
		}

		public class GetChargesStoneListResponse : SessionResponse
		{
			/// <summary>
			/// Keyed by numeric strings in display order.
			/// </summary>
			public HashResponse<DispList> disp_list { get; set; }

			/// <summary>
			/// 1 when the registered birthday makes the player a minor.
			/// </summary>
			public int minor_flag { get; set; }

			public class DispList
			{
				/// <summary>
				/// The store's product id, as IAPManager and BuyChargesStone take it.
				/// </summary>
				public string product_id { get; set; }

				public string name { get; set; }

				/// <summary>
				/// Price in yen.
				/// </summary>
				public int price { get; set; }

				/// <summary>
				/// Stones the product gives.
				/// </summary>
				public int num { get; set; }

				/// <summary>
				/// Purchases left for a limited product, which sells until end_date; 0 for a
				/// product on sale without limit.
				/// </summary>
				public int count { get; set; }

				public DateTime end_date { get; set; }

				/// <summary>
				/// 0 when the product can be bought; any other value when buying it would pass the
				/// monthly spending limit.
				/// </summary>
				public int buyable_flag { get; set; }
			}
		}
	}
}
