/*
 * Declares the session call to /quest/get_supporter_list.php. Its reply splits supporter
 * candidates into a friend group and an other group, each a HashResponse under supporter_list.
 */
using WebAPI;

namespace WebAPI.Gen
{
	public class GetSupporterList : GenAPI<GetSupporterList.GetSupporterListResponse>
	{
		public GetSupporterList()
		{
			this.useSession = true;
			this.url = "/quest/get_supporter_list.php";
		}

		public class GetSupporterListResponse : SessionResponse
		{
			public SupporterList supporter_list { get; set; }

			public class SupporterList
			{
				public HashResponse<FriendSupporterList> friend_supporter_list { get; set; }

				public HashResponse<OtherSupporterList> other_supporter_list { get; set; }
			}

			/// <summary>
			/// Has exactly the same properties as OtherSupporterList, but the two are distinct
			/// types. An entry of one cannot be assigned to the other without copying each field.
			/// </summary>
			public class FriendSupporterList
			{
				public string player_name { get; set; }

				public int player_level { get; set; }

				public int player_grade { get; set; }

				/// <summary>
				/// Kept as a string rather than a DateTime, unlike the date fields in the other
				/// replies here.
				/// </summary>
				public string last_login_date { get; set; }

				public int leader_card_id { get; set; }

				public int card_level { get; set; }

				public int card_max_level { get; set; }

				public int card_exp { get; set; }

				public int card_special_skill_level { get; set; }

				public int point { get; set; }
			}

			public class OtherSupporterList
			{
				public string player_name { get; set; }

				public int player_level { get; set; }

				public int player_grade { get; set; }

				public string last_login_date { get; set; }

				public int leader_card_id { get; set; }

				public int card_level { get; set; }

				public int card_max_level { get; set; }

				public int card_exp { get; set; }

				public int card_special_skill_level { get; set; }

				public int point { get; set; }
			}
		}
	}
}
