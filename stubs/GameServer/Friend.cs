// Stand-in game server: the /friend API of the friend screens (friends, requests sent and
// received, search) and the invite screen's status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>FriendManager's api_type (FriendApiType in the client).</summary>
		const int FriendApplication = 1, FriendApproval = 2, FriendIgnore = 3, FriendCancel = 4, FriendWithdrawal = 5, FriendSearch = 6;

		/// <summary>The players who sent this player a request it has not answered, in the order they sent it.</summary>
		IEnumerable<PlayerState> ApprovalWait(PlayerState player)
		{
			return Players.Values.Where(other => other.Applying.Contains(player.PlayerId)).OrderBy(other => other.Applying.IndexOf(player.PlayerId));
		}

		/// <summary>
		/// A player as the friend screens show it: name, level, grade, last login and the leader of
		/// the selected party.
		/// </summary>
		Dictionary<string, object> FriendEntry(PlayerState player)
		{
			var party = player.Parties.Values.FirstOrDefault(x => x.Selected);
			CardState leader;
			if (party == null || !player.Cards.TryGetValue(party.Leader, out leader))
			{
				leader = player.Cards.Values.First();
			}
			return new Dictionary<string, object>
			{
				{ "player_name", player.Name },
				{ "player_level", player.Level },
				{ "player_grade", player.Grade },
				{ "last_login_date", Date(player.LastLoginTime) },
				{ "leader_card_id", leader.MasterCardId },
				{ "card_level", leader.Level },
				{ "card_max_level", leader.MaxLevel },
				{ "card_exp", leader.Exp },
				{ "card_special_skill_level", leader.SkillLevel },
			};
		}

		/// <summary>Players by id, in the order given.</summary>
		Dictionary<string, object> FriendEntries(IEnumerable<PlayerState> players)
		{
			var entries = new Dictionary<string, object>();
			foreach (var player in players)
			{
				entries[player.PlayerId] = FriendEntry(player);
			}
			return entries;
		}

		[Api("/friend/get_friend_list.php")]
		Dictionary<string, object> GetFriendList(ApiRequest request)
		{
			var player = request.Player;
			return new Dictionary<string, object>
			{
				{ "friend_count", player.Friends.Count },
				{ "friend_limit", player.FriendCapacity },
				{ "approval_wait_list", FriendEntries(ApprovalWait(player)) },
				{ "friend_list", FriendEntries(player.Friends.Select(id => Players[id])) },
				{ "applying_list", FriendEntries(player.Applying.Select(id => Players[id])) },
			};
		}

		/// <summary>
		/// One action on another player (api_type, see above). A search or a request names an
		/// unknown player with 91213 and the player itself with 91212; the other actions answer
		/// 91211 for an unknown player and 91206 when the friendship or request they act on is not
		/// there. A request to a friend is 91203, one already sent either way 91202; a friendship
		/// needs room on both sides (91207 this player's FriendCapacity, 91208 the other's). The
		/// result is the found player (search), the requests still sent (request, withdrawal), the
		/// requests still received and the friends (approval, denial), or the friends (ending one).
		/// </summary>
		[Api("/friend/friend_manager.php")]
		Dictionary<string, object> FriendManager(ApiRequest request)
		{
			var player = request.Player;
			var type = request.Int("api_type");
			var otherId = request.Int("friend_player_id").ToString(CultureInfo.InvariantCulture);
			PlayerState other;
			if (!Players.TryGetValue(otherId, out other))
			{
				throw new ApiError(type == FriendSearch || type == FriendApplication ? 91213 : 91211, "unknown player");
			}
			if (other == player && (type == FriendSearch || type == FriendApplication))
			{
				throw new ApiError(91212, "the player's own id");
			}

			Dictionary<string, object> result;
			switch (type)
			{
			case FriendSearch:
				result = FriendEntries(new[] { other });
				break;
			case FriendApplication:
				if (player.Friends.Contains(otherId))
				{
					throw new ApiError(91203, "already friends");
				}
				if (player.Applying.Contains(otherId) || other.Applying.Contains(player.PlayerId))
				{
					throw new ApiError(91202, "already asked");
				}
				CheckFriendRoom(player, other);
				player.Applying.Add(otherId);
				result = FriendEntries(player.Applying.Select(id => Players[id]));
				break;
			case FriendWithdrawal:
				if (!player.Applying.Remove(otherId))
				{
					throw new ApiError(91206, "no request sent");
				}
				result = FriendEntries(player.Applying.Select(id => Players[id]));
				break;
			case FriendApproval:
			case FriendIgnore:
				if (!other.Applying.Contains(player.PlayerId))
				{
					throw new ApiError(91206, "no request received");
				}
				if (type == FriendApproval)
				{
					CheckFriendRoom(player, other);
					player.Friends.Add(otherId);
					other.Friends.Add(player.PlayerId);
				}
				other.Applying.Remove(player.PlayerId);
				result = new Dictionary<string, object> { { "friends", FriendEntries(player.Friends.Select(id => Players[id])) } };
				if (ApprovalWait(player).Any())
				{
					result["approvalWait"] = FriendEntries(ApprovalWait(player));
				}
				break;
			case FriendCancel:
				if (!player.Friends.Remove(otherId))
				{
					throw new ApiError(91206, "not friends");
				}
				other.Friends.Remove(player.PlayerId);
				result = new Dictionary<string, object> { { "friends", FriendEntries(player.Friends.Select(id => Players[id])) } };
				break;
			default:
				throw new ApiError(1, "no api_type " + type);
			}
			return new Dictionary<string, object>
			{
				{ "result", result },
				{ "friend_count", player.Friends.Count },
				{ "friend_limit", player.FriendCapacity },
			};
		}

		static void CheckFriendRoom(PlayerState player, PlayerState other)
		{
			if (player.Friends.Count >= player.FriendCapacity)
			{
				throw new ApiError(91207, "no room for friends");
			}
			if (other.Friends.Count >= other.FriendCapacity)
			{
				throw new ApiError(91208, "the other player has no room for friends");
			}
		}

		/// <summary>
		/// The invite screen: the id that others search and that the invite link carries, and how
		/// many players have come by this player's invitation.
		/// </summary>
		[Api("/player/get_invite_status.php")]
		Dictionary<string, object> GetInviteStatus(ApiRequest request)
		{
			return new Dictionary<string, object>
			{
				{ "player_auth_code", request.Player.PlayerId },
				{ "invited_count", request.Player.InviteCount },
			};
		}

		/// <summary>
		/// For tests: a new player of the name, made as CreateUser makes one, its tutorial over; an
		/// inviter's id counts one more invited player. Its id.
		/// </summary>
		public string AddPlayer(string name, string inviterId = null)
		{
			lock (Lock)
			{
				var nonce = (string)GetNonce(null)["nonce_data"];
				var form = new Dictionary<string, object> { { "nonce_data", nonce }, { "platform_id", Guid.NewGuid().ToString("N") }, { "platform_type", "2" } };
				var player = Players[(string)CreateUser(new ApiRequest { Form = form })["player_id"]];
				player.Name = name;
				player.TutorialStatus = new string('1', PlayerState.TutorialFlagCount);
				if (inviterId != null)
				{
					Players[inviterId].InviteCount++;
				}
				SaveState();
				return player.PlayerId;
			}
		}

		/// <summary>For tests: the player asks the other to be friends (apply), or with both set makes them friends.</summary>
		public void Befriend(string playerId, string otherId, bool both)
		{
			lock (Lock)
			{
				if (both)
				{
					Players[playerId].Friends.Add(otherId);
					Players[otherId].Friends.Add(playerId);
				}
				else
				{
					Players[playerId].Applying.Add(otherId);
				}
				SaveState();
			}
		}

		/// <summary>For tests: the player's state (a test in another application domain gets a copy).</summary>
		public PlayerState Player(string playerId)
		{
			lock (Lock)
			{
				return Players[playerId];
			}
		}
	}
}
