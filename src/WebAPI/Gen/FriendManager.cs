using WebAPI;

namespace WebAPI.Gen
{
	/// <summary>
	/// Session-bound call that acts on one other player; api_type is a FriendApiType value and
	/// friend_player_id names the player.
	/// </summary>
	public class FriendManager : GenAPI<FriendManager.FriendManagerResponse>
	{
		public FriendManager(int friend_player_id, int api_type)
		{
			this.useSession = true;
			this.url = "/friend/friend_manager.php";
			AddFormField("friend_player_id", friend_player_id);
			AddFormField("api_type", api_type);
		}

		public class FriendManagerResponse : SessionResponse
		{
			public Result result { get; set; }

			/// <summary>
			/// Counts after the action.
			/// </summary>
			public int friend_limit { get; set; }

			public int friend_count { get; set; }

			/// <summary>
			/// Players keyed by id. A search answers the player found, and a request or a
			/// withdrawal the requests still sent. Approval and denial answer approvalWait (the
			/// requests still received, unset when none is left) and friends; ending a friendship
			/// answers friends.
			/// </summary>
			public class Result
			{
				private readonly HashResponse<Friend> players = new HashResponse<Friend>();

				public HashResponse<Friend> friends { get; set; }

				public HashResponse<Friend> approvalWait { get; set; }

				public Friend this[string playerId]
				{
					get { return players[playerId]; }
					set { players[playerId] = value; }
				}

				public System.Collections.Generic.Dictionary<string, Friend>.KeyCollection Keys
				{
					get { return players.Keys; }
				}
			}

			/// <summary>
			/// Same fields as the entries of GetFriendList.
			/// </summary>
			public class Friend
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
