// Stand-in game server: the /ranking API (the running and finished score rankings and a page of
// one) and the PvP ranking of a league, computed from the players the server holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	/// <summary>
	/// A score ranking the server runs: its id (the client's uuid is the id as text), the ranking
	/// it follows (LastId, 0 for none), category (1 event, 2 defense), type (the unit of its
	/// points: 1 pt, 2 enemies, 3 metres), name, banner under the storage's Ranking folder, place
	/// among the banners and time. A player's points in it are PlayerState.RankingPoints.
	/// </summary>
	public class RankingData
	{
		public int Id;
		public int LastId;
		public int Category;
		public int Type;
		public string Name;
		public string Banner;
		public int Order;
		public DateTime Start;
		public DateTime End;
	}

	public partial class Server
	{
		/// <summary>The rankings: the event ranking of this week, the one of two weeks ago that it follows, and this week's defense ranking.</summary>
		public readonly List<RankingData> Rankings = new List<RankingData>
		{
			new RankingData { Id = 1, Category = 1, Type = 1, Name = "第1回 吸血鬼討伐ランキング", Banner = "ranking_event_01", Order = 1,
				Start = DateTime.Today.AddDays(-15), End = DateTime.Today.AddDays(-8).AddHours(22) },
			new RankingData { Id = 2, LastId = 1, Category = 1, Type = 1, Name = "第2回 吸血鬼討伐ランキング", Banner = "ranking_event_02", Order = 1,
				Start = DateTime.Today.AddDays(-1), End = DateTime.Today.AddDays(6).AddHours(22) },
			new RankingData { Id = 3, Category = 2, Type = 2, Name = "新宿防衛戦ランキング", Banner = "ranking_defense_01", Order = 2,
				Start = DateTime.Today.AddDays(-1), End = DateTime.Today.AddDays(6).AddHours(22) },
		};

		/// <summary>The PvP season's banner under the storage's Ranking folder and its place among the banners.</summary>
		public string PvpRankingBanner = "ranking_pvp_01";
		public int PvpRankingOrder = 3;

		static string RankingKey(int id)
		{
			return id.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>A ranking's entrants (the players with points in it), most points first, equal points by player id.</summary>
		List<PlayerState> RankingEntrants(int rankingId)
		{
			int point;
			return Players.Values.Where(player => player.RankingPoints.TryGetValue(rankingId, out point) && point > 0)
				.OrderByDescending(player => player.RankingPoints[rankingId]).ThenBy(player => ToInt(player.PlayerId)).ToList();
		}

		/// <summary>The place of the entrant at index: one more than the entrants with more points.</summary>
		static int RankingRank(List<PlayerState> entrants, int index, Func<PlayerState, int> point)
		{
			return entrants.Count(other => point(other) > point(entrants[index])) + 1;
		}

		/// <summary>The leader card of the player's selected party (or null).</summary>
		static CardState RankingLeader(PlayerState player)
		{
			var party = player.Parties.Values.FirstOrDefault(other => other.Selected);
			CardState card;
			return party != null && player.Cards.TryGetValue(party.Leader, out card) ? card : null;
		}

		/// <summary>
		/// The running and coming rankings (now_ranking_list, each with the uuid of the one it
		/// follows) and the finished ones (last_ranking_list), by uuid, each list with the PvP
		/// season beside them ("pvp") while it runs or once it has ended.
		/// </summary>
		[Api("/ranking/get_ranking_list.php")]
		Dictionary<string, object> GetRankingList(ApiRequest request)
		{
			var now = Now();
			var current = new Dictionary<string, object>();
			var last = new Dictionary<string, object>();
			foreach (var ranking in Rankings)
			{
				var node = new Dictionary<string, object>
				{
					{ "ranking_id", ranking.Id },
					{ "category", ranking.Category },
					{ "ranking_type", ranking.Type },
					{ "name", ranking.Name },
					{ "start_date", Date(ranking.Start) },
					{ "end_date", Date(ranking.End) },
					{ "banner_img", ranking.Banner },
					{ "order", ranking.Order },
				};
				if (now < ranking.End)
				{
					node["last_uuid"] = ranking.LastId == 0 ? string.Empty : RankingKey(ranking.LastId);
					current[RankingKey(ranking.Id)] = node;
				}
				else
				{
					last[RankingKey(ranking.Id)] = node;
				}
			}
			var pvp = new Dictionary<string, object>
			{
				{ "pvp_id", PvpId },
				{ "pvp_num", PvpId },
				{ "pvp_name", PvpTitle1 },
				{ "banner_img", PvpRankingBanner },
				{ "start_date", Date(PvpStart) },
				{ "end_date", Date(PvpEnd) },
				{ "order", PvpRankingOrder },
				{ "status", PvpStatus(now) },
			};
			(now < PvpEnd ? current : last)["pvp"] = pvp;
			return new Dictionary<string, object>
			{
				{ "now_ranking_list", current },
				{ "last_ranking_list", last },
			};
		}

		/// <summary>
		/// The entrants of the ranking (uuid) placed from start_rank to end_rank (places counted
		/// from 1 in the ranking's order), the player's place and index in it (0 and -1 when not an
		/// entrant) and in the ranking last_uuid, and the number of entrants.
		/// </summary>
		[Api("/ranking/get_ranking_info.php")]
		Dictionary<string, object> GetRankingInfo(ApiRequest request)
		{
			var player = request.Player;
			var ranking = Rankings.FirstOrDefault(other => RankingKey(other.Id) == request.String("uuid"));
			if (ranking == null)
			{
				throw new ApiError(1, "no such ranking");
			}
			var entrants = RankingEntrants(ranking.Id);
			Func<PlayerState, int> point = other => other.RankingPoints[ranking.Id];
			var start = Math.Max(1, request.Int("start_rank"));
			var end = Math.Min(entrants.Count, request.Int("end_rank"));
			var list = new List<object>();
			for (var index = start - 1; index < end; index++)
			{
				var entrant = entrants[index];
				var leader = RankingLeader(entrant);
				list.Add(new Dictionary<string, object>
				{
					{ "player_id", ToInt(entrant.PlayerId) },
					{ "player_name", entrant.Name },
					{ "player_level", entrant.Level },
					{ "player_grade", entrant.Grade },
					{ "last_login_date", Date(entrant.LastLoginDate) },
					{ "leader_card_id", leader == null ? 0 : leader.MasterCardId },
					{ "card_level", leader == null ? 0 : leader.Level },
					{ "card_max_level", leader == null ? 0 : leader.MaxLevel },
					{ "card_exp", leader == null ? 0 : leader.Exp },
					{ "card_special_skill_level", leader == null ? 0 : leader.SkillLevel },
					{ "rank", RankingRank(entrants, index, point) },
					{ "index", index },
					{ "point", point(entrant) },
				});
			}
			var own = entrants.IndexOf(player);
			var lastRanking = Rankings.FirstOrDefault(other => RankingKey(other.Id) == request.String("last_uuid"));
			var lastEntrants = lastRanking == null ? new List<PlayerState>() : RankingEntrants(lastRanking.Id);
			var lastOwn = lastEntrants.IndexOf(player);
			return new Dictionary<string, object>
			{
				{ "ranking_info", list },
				{ "user_rank", own < 0 ? 0 : RankingRank(entrants, own, point) },
				{ "user_index", own },
				{ "last_user_rank", lastOwn < 0 ? 0 : RankingRank(lastEntrants, lastOwn, other => other.RankingPoints[lastRanking.Id]) },
				{ "last_user_index", lastOwn },
				{ "join_count", entrants.Count },
				{ "ranking_basic_data", new Dictionary<string, object>
					{
						{ "ranking_id", ranking.Id },
						{ "name", ranking.Name },
						{ "category", ranking.Category },
						{ "start_date", Date(ranking.Start) },
						{ "end_date", Date(ranking.End) },
					} },
			};
		}

		/// <summary>
		/// The entrants of a PvP league from offset (counted from 0), limit of them, most ranking
		/// points first (equal points by player id), keyed by their place in that order from 1;
		/// the player's place and index in the league (0 and -1 when not in it) and the league's
		/// number of entrants. The team level shown is the party's level.
		/// </summary>
		[Api("/pvp/get_pvp_ranking_data_list.php")]
		Dictionary<string, object> GetPvpRankingDataList(ApiRequest request)
		{
			var player = request.Player;
			if (request.Int("pvp_id") != PvpId)
			{
				throw new ApiError(100001, "no such PvP season");
			}
			var league = request.Int("league_id");
			var entrants = PvpPlayers().Where(other => other.PvpLeague == league)
				.OrderByDescending(other => other.PvpPoint).ThenBy(other => ToInt(other.PlayerId)).ToList();
			var list = new Dictionary<string, object>();
			var offset = Math.Max(0, request.Int("offset"));
			for (var index = offset; index < Math.Min(entrants.Count, offset + request.Int("limit")); index++)
			{
				var entrant = entrants[index];
				CardState leader;
				entrant.Cards.TryGetValue(entrant.PvpParty.Cards[entrant.PvpParty.LeaderSlot - 1], out leader);
				list[(index + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "player_name", entrant.Name },
					{ "player_level", PvpPartyLevel(entrant) },
					{ "player_grade", entrant.Grade },
					{ "league_name", LeagueName(entrant.PvpLeague) },
					{ "pvp_win", entrant.PvpWins + entrant.PvpPerfectWins },
					{ "pvp_lose", entrant.PvpLoses },
					{ "rank", PvpRank(entrant) },
					{ "index", index },
					{ "point", entrant.PvpPoint },
					{ "party_name", entrant.PvpParty.Name },
					{ "leader_card_id", leader == null ? 0 : leader.MasterCardId },
					{ "leader_card_level", leader == null ? 0 : leader.Level },
					{ "leader_card_max_level", leader == null ? 0 : leader.MaxLevel },
					{ "leader_card_special_skill_level", leader == null ? 0 : leader.SkillLevel },
					{ "leader_card_exp", leader == null ? 0 : leader.Exp },
				};
			}
			var own = entrants.IndexOf(player);
			return new Dictionary<string, object>
			{
				{ "ranking_info", list },
				{ "user_rank", own < 0 ? 0 : PvpRank(player) },
				{ "user_index", own },
				{ "join_count", entrants.Count },
			};
		}

		/// <summary>
		/// For tests: count new players, name1 to nameN, made as CreateUser makes one (AddPlayer one
		/// at a time saves the state each time, which is slow for many); the first has point points
		/// in the ranking (none for ranking 0), each next one a point fewer.
		/// </summary>
		public string[] AddPlayers(string name, int count, int rankingId, int point)
		{
			lock (Lock)
			{
				var ids = new string[count];
				for (var i = 0; i < count; i++)
				{
					var form = new Dictionary<string, object> { { "nonce_data", (string)GetNonce(null)["nonce_data"] }, { "platform_id", Guid.NewGuid().ToString("N") }, { "platform_type", "2" } };
					var player = Players[(string)CreateUser(new ApiRequest { Form = form })["player_id"]];
					player.Name = name + (i + 1);
					if (rankingId != 0)
					{
						player.RankingPoints[rankingId] = point - i;
					}
					ids[i] = player.PlayerId;
				}
				SaveState();
				return ids;
			}
		}

		/// <summary>For tests: the player's points in a ranking.</summary>
		public void SetRankingPoint(string playerId, int rankingId, int point)
		{
			lock (Lock)
			{
				Players[playerId].RankingPoints[rankingId] = point;
				SaveState();
			}
		}

		/// <summary>For tests: the player's PvP league and ranking points; a player without a PvP party enters the season with its selected party's cards.</summary>
		public void SetPvpPoint(string playerId, int league, int point)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				if (player.PvpParty == null)
				{
					var party = player.Parties.Values.First(other => other.Selected);
					player.PvpParty = new PvpPartyState { Name = player.Name + "隊" };
					new[] { party.Leader, party.Member1, party.Member2, party.Member3, party.Member4 }.CopyTo(player.PvpParty.Cards, 0);
				}
				player.PvpLeague = league;
				player.PvpPoint = point;
				SaveState();
			}
		}
	}
}
