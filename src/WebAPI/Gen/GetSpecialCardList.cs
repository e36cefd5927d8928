/*
 * Declares the session call to /card/get_special_card_list.php, whose reply lists special cards
 * inside a HashResponse.
 */
using System;
using WebAPI;

namespace WebAPI.Gen
{
	public class GetSpecialCardList : GenAPI<GetSpecialCardList.GetSpecialCardListResponse>
	{
		public GetSpecialCardList()
		{
			this.useSession = true;
			this.url = "/card/get_special_card_list.php";
		}

		public class GetSpecialCardListResponse : SessionResponse
		{
			public HashResponse<CardList> card_list { get; set; }

			public class CardList
			{
				public int mt_card_id { get; set; }

				public int item_id { get; set; }

				public int force_type { get; set; }

				public int force_param { get; set; }

				/// <summary>
				/// These names have no underscore, unlike start_date and end_date in the other
				/// replies here. Both values are DateTime.
				/// </summary>
				public DateTime startdate { get; set; }

				public DateTime enddate { get; set; }
			}
		}
	}
}
