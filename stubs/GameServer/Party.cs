// Stand-in game server: the quest parties of the party editor (members, main party, names).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// The longest party name the server takes (SetPartyName's 90505), in half-width letters: a
		/// full-width letter counts two.
		/// </summary>
		public int PartyNameLimit = 20;

		static int NameWidth(string name)
		{
			return name.Sum(c => c < 0x100 || (c >= 0xFF61 && c <= 0xFF9F) ? 1 : 2);
		}

		static PartyState PartyOf(PlayerState player, int partyId)
		{
			PartyState party;
			if (!player.Parties.TryGetValue(partyId, out party))
			{
				throw new ApiError(90002, "no party " + partyId);
			}
			return party;
		}

		/// <summary>
		/// The five slots of a party as player card ids, 0 for an empty slot: the leader must be
		/// set, every other id must be a card of the player and no card may stand twice.
		/// </summary>
		[Api("/card/set_party_data.php")]
		Dictionary<string, object> SetPartyData(ApiRequest request)
		{
			var player = request.Player;
			var party = PartyOf(player, request.Int("party_id"));
			var ids = new[] { request.Int("leader_id"), request.Int("member_id1"), request.Int("member_id2"), request.Int("member_id3"), request.Int("member_id4") };
			var set = ids.Where(id => id != 0).ToList();
			if (ids[0] == 0 || set.Any(id => !player.Cards.ContainsKey(id)) || set.Distinct().Count() != set.Count)
			{
				throw new ApiError(90002, "bad party members");
			}
			party.Leader = ids[0];
			party.Member1 = ids[1];
			party.Member2 = ids[2];
			party.Member3 = ids[3];
			party.Member4 = ids[4];
			return new Dictionary<string, object>();
		}

		/// <summary>Makes the party the main one (the one quests take).</summary>
		[Api("/card/select_party.php")]
		Dictionary<string, object> SelectParty(ApiRequest request)
		{
			var player = request.Player;
			var party = PartyOf(player, request.Int("party_id"));
			foreach (var other in player.Parties.Values)
			{
				other.Selected = other == party;
			}
			return new Dictionary<string, object>();
		}

		/// <summary>Renames a party: an empty name is 90102, one wider than PartyNameLimit 90505.</summary>
		[Api("/card/set_party_name.php")]
		Dictionary<string, object> SetPartyName(ApiRequest request)
		{
			var party = PartyOf(request.Player, request.Int("party_id"));
			var name = (request.String("party_name") ?? string.Empty).Trim();
			if (name.Length == 0)
			{
				throw new ApiError(90102, "empty party name");
			}
			if (NameWidth(name) > PartyNameLimit)
			{
				throw new ApiError(90505, "party name too long");
			}
			party.Name = name;
			return new Dictionary<string, object>();
		}

		/// <summary>For tests: a party's name, main flag and slots (leader first), or null for an unknown player or party.</summary>
		public string[] PartySummary(string playerId, int partyId)
		{
			lock (Lock)
			{
				PlayerState player;
				PartyState party;
				if (!Players.TryGetValue(playerId, out player) || !player.Parties.TryGetValue(partyId, out party))
				{
					return null;
				}
				return new[] { party.Name, party.Selected ? "main" : "", string.Join(",", new[] { party.Leader, party.Member1, party.Member2, party.Member3, party.Member4 }.Select(id => id.ToString()).ToArray()) };
			}
		}
	}
}
