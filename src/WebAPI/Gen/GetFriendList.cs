using WebAPI;

namespace WebAPI.Gen
{
	/// <summary>
	/// Session-bound call for the friend screens: the friends, the requests received and the
	/// requests sent, each keyed by player id, with the friend count and its limit.
	/// </summary>
	public class GetFriendList : GenAPI<GetFriendList.GetFriendListResponse>
	{
		public GetFriendList()
		{
			this.useSession = true;
			this.url = "/friend/get_friend_list.php";
		}

		public class GetFriendListResponse : SessionResponse
		{
			public int friend_count { get; set; }

			public int friend_limit { get; set; }

			/// <summary>
			/// Requests other players sent to this player, waiting for approval or denial.
			/// </summary>
			public HashResponse<ApprovalWaitList> approval_wait_list { get; set; }

			public HashResponse<FriendList> friend_list { get; set; }

			/// <summary>
			/// Requests this player sent that the other side has not answered yet.
			/// </summary>
			public HashResponse<ApplyingList> applying_list { get; set; }

			/// <summary>
			/// The three lists have identical fields but are separate types, so FriendBanner has
			/// one Init for each.
			/// </summary>
			public class ApprovalWaitList
			{
				public string player_name { get; set; }

				public int player_level { get; set; }

				public int player_grade { get; set; }

				/// <summary>
				/// Kept as a raw string; FriendBanner parses it with DateTime.Parse.
				/// </summary>
				public string last_login_date { get; set; }

				public int leader_card_id { get; set; }

				public int card_level { get; set; }

				public int card_max_level { get; set; }

				public int card_exp { get; set; }

				public int card_special_skill_level { get; set; }
			}

			public class FriendList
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
			}

			public class ApplyingList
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
			}
		}
	}
}
