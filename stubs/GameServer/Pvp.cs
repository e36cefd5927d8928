// Stand-in game server: the /pvp API (the PvP lobby, the PvP party, rivals, PvP battles and their
// history), computed from the players the server holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>The season's id and titles, and the title picture under the storage's Lobby folder.</summary>
		public int PvpId = 1;
		public string PvpTitle1 = "第1回 特務演習";
		public string PvpTitle2 = "リーグ戦開催中";
		public string PvpTitleImage = "pvp_title_01";

		/// <summary>The quest whose clear opens PvP: the story's chapter 3 (新宿, normal), as the home screen's lock message names it.</summary>
		public int PvpUnlockQuest = 1030101;

		/// <summary>The leagues by id, lowest first; each spans PvpLeaguePoints ranking points from 1000 up.</summary>
		public static readonly string[] PvpLeagues = { "Eリーグ", "Dリーグ", "Cリーグ", "Bリーグ", "Aリーグ" };
		public const int PvpLeaguePoints = 200;

		/// <summary>Ranking points of a win (a perfect win by the kill count gives more) and of a loss; each enemy defeated adds PvpDefeatPoint.</summary>
		public int PvpWinPoint = 50, PvpPerfectWinPoint = 80, PvpLosePoint = -20, PvpDefeatPoint = 5;

		/// <summary>The gold the PvP item (団結力アップ) costs: PvpItemCost more for each use since the count was reset.</summary>
		public int PvpItemCost = 500;

		int PvpItemUseCost(PlayerState player)
		{
			return PvpItemCost * (player.PvpItemUseCount + 1);
		}

		/// <summary>The time of a PvP battle (seconds) and its background under Battle/BattlePvp.</summary>
		public int PvpTimeLimit = 180;
		public string PvpBackground = "bg_pvp_01";

		/// <summary>
		/// The rivals the server seeds while no other player has a PvP party: names and ranking
		/// points (above, level with and below a new player's 1000), each with a party of the
		/// master's cards.
		/// </summary>
		static readonly string[] SeedRivalNames = { "演習兵A", "演習兵B", "演習兵C" };
		static readonly int[] SeedRivalPoints = { 1150, 1000, 850 };

		int PvpSettingInt(string key)
		{
			return int.Parse((string)MasterRow("MstPvPSettingParam", "mpsp_key", key)["mpsp_value"], CultureInfo.InvariantCulture);
		}

		static string LeagueName(int league)
		{
			return PvpLeagues[league - 1];
		}

		/// <summary>The players with a PvP party (those who entered the season).</summary>
		IEnumerable<PlayerState> PvpPlayers()
		{
			return Players.Values.Where(player => player.PvpParty != null);
		}

		/// <summary>The place in the league: one more than the players of the league with more points.</summary>
		int PvpRank(PlayerState player)
		{
			return PvpPlayers().Count(other => other.PvpLeague == player.PvpLeague && other.PvpPoint > player.PvpPoint) + 1;
		}

		/// <summary>Seeds the rivals once, when no player but the asking one has a PvP party.</summary>
		void SeedPvpRivals(PlayerState asking)
		{
			if (PvpPlayers().Any(player => player != asking))
			{
				return;
			}
			var cards = Master("MstCardInfo").Take(5).ToList();
			for (var i = 0; i < SeedRivalNames.Length; i++)
			{
				var rival = new PlayerState
				{
					PlayerId = (++lastPlayerId).ToString(CultureInfo.InvariantCulture),
					Name = SeedRivalNames[i],
					PvpPoint = SeedRivalPoints[i],
					PvpParty = new PvpPartyState { Name = SeedRivalNames[i] + "隊" },
				};
				for (var position = 0; position < cards.Count; position++)
				{
					var status = MasterRow("MstCardStatus", "mcs_id", cards[position]["mci_id"]);
					var card = rival.AddCard(ToInt(cards[position]["mci_id"]), ToInt(status["mcs_maxlevel"]));
					card.Level = 1 + i * 5;
					rival.PvpParty.Cards[position] = card.Id;
					rival.PvpParty.Positions[position] = position + 1;
				}
				Players.Add(rival.PlayerId, rival);
			}
		}

		/// <summary>The party by slot, in the form of every PvP reply: position_id, the card and its leader flag.</summary>
		Dictionary<string, object> PvpPartyInfo(PlayerState player)
		{
			var positions = new Dictionary<string, object>();
			if (player.PvpParty == null)
			{
				return positions;
			}
			for (var slot = 1; slot <= player.PvpParty.Cards.Length; slot++)
			{
				CardState card;
				if (!player.Cards.TryGetValue(player.PvpParty.Cards[slot - 1], out card))
				{
					continue;
				}
				positions[slot.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "position_id", player.PvpParty.Positions[slot - 1] },
					{ "p_card_id", card.Id },
					{ "card_id", card.MasterCardId },
					{ "card_level", card.Level },
					{ "card_max_level", card.MaxLevel },
					{ "card_exp", card.Exp },
					{ "card_special_skill", card.SkillLevel },
					{ "leader", slot == player.PvpParty.LeaderSlot ? 1 : 0 },
				};
			}
			return positions;
		}

		/// <summary>The party level: the sum of its cards' levels.</summary>
		static int PvpPartyLevel(PlayerState player)
		{
			CardState card = null;
			return player.PvpParty == null ? 0 : player.PvpParty.Cards.Sum(id => player.Cards.TryGetValue(id, out card) ? card.Level : 0);
		}

		/// <summary>A player as rivals and battles show one: name, grade, league, place, counts and party.</summary>
		Dictionary<string, object> PvpPlayerInfo(PlayerState player, bool partyLevel)
		{
			var party = new Dictionary<string, object>
			{
				{ "name", player.PvpParty == null ? string.Empty : player.PvpParty.Name },
				{ "party_info", PvpPartyInfo(player) },
			};
			if (partyLevel)
			{
				party["party_lv"] = PvpPartyLevel(player);
			}
			return new Dictionary<string, object>
			{
				{ "player_id", ToInt(player.PlayerId) },
				{ "player_name", player.Name },
				{ "pvp_id", PvpId },
				{ "grade_id", player.Grade },
				{ "grade_point", player.GradePoint },
				{ "league_id", player.PvpLeague },
				{ "league_name", LeagueName(player.PvpLeague) },
				{ "rank", PvpRank(player) },
				{ "ranking_point", player.PvpPoint },
				{ "perfect_win_count", player.PvpPerfectWins },
				{ "win_count", player.PvpWins },
				{ "lose_count", player.PvpLoses },
				{ "pvp_party", party },
			};
		}

		int PvpStatus(DateTime now)
		{
			return now < PvpStart ? 3 : now < PvpEnd ? 1 : 2;
		}

		/// <summary>PvP AP at the time: full from PvpRecoveryTime on, else one point less per interval still to run, rounded up.</summary>
		int PvpAp(PlayerState player, DateTime now)
		{
			var max = PvpSettingInt("PVP_MAX_BATTLE_AP");
			var interval = PvpSettingInt("PVP_BATTLE_AP_RECOVERY_INTERVAL");
			var remain = (int)Math.Floor((player.PvpRecoveryTime - now).TotalSeconds);
			return remain < 1 ? max : Math.Max(0, max - (remain + interval - 1) / interval);
		}

		/// <summary>
		/// The lobby's data: the season, the player's league, place and record, the PvP party, and
		/// a league change not yet told (told once). 100001 while PvP is locked for the player.
		/// </summary>
		[Api("/pvp/get_pvp_mypage_data.php")]
		Dictionary<string, object> GetPvpMypageData(ApiRequest request)
		{
			var player = request.Player;
			if (!player.PvpUnlocked)
			{
				throw new ApiError(100001, "PvP is locked");
			}
			var now = Now();
			var best = player.PvpHistory.Count == 0 ? 0 : player.PvpHistory.Max(history => history.League);
			object change = null;
			if (player.PvpLeagueChange != 0)
			{
				change = new Dictionary<string, object>
				{
					{ "change_flag", player.PvpLeagueChange },
					{ "league_id", player.PvpPrevLeague },
					{ "league_name", LeagueName(player.PvpPrevLeague) },
				};
				player.PvpLeagueChange = 0;
			}
			var border = new Dictionary<string, object>();
			for (var league = 1; league <= PvpLeagues.Length; league++)
			{
				border[league.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "rank", PvpPlayers().Count(other => other.PvpLeague >= league) },
					{ "option", new Dictionary<string, object>() },
				};
			}
			return new Dictionary<string, object>
			{
				{ "mypage_data", new Dictionary<string, object>
					{
						{ "player_id", ToInt(player.PlayerId) },
						{ "pvp_ap", PvpAp(player, now) },
						{ "next_recovery_date", Date(player.PvpRecoveryTime > now ? player.PvpRecoveryTime : now) },
						{ "grade_id", player.Grade },
						{ "grade_point", player.GradePoint },
						{ "pvp_id", PvpId },
						{ "pvp_title1", PvpTitle1 },
						{ "pvp_title2", PvpTitle2 },
						{ "pvp_title_img", PvpTitleImage },
						{ "start_date", Date(PvpStart) },
						{ "end_date", Date(PvpEnd) },
						{ "league_id", player.PvpLeague },
						{ "league_name", LeagueName(player.PvpLeague) },
						{ "rank", PvpRank(player) },
						{ "ranking_point", player.PvpPoint },
						{ "ranking_join_count", PvpPlayers().Count(other => other.PvpLeague == player.PvpLeague) },
						{ "perfect_win_count", player.PvpPerfectWins },
						{ "win_count", player.PvpWins },
						{ "lose_count", player.PvpLoses },
						{ "defeat_count", player.PvpDefeats },
						{ "win_streak", player.PvpWinStreak },
						{ "best_win_streak", player.PvpBestWinStreak },
						{ "item_use_count", player.PvpItemUseCount },
						{ "item_use_cost", PvpItemUseCost(player) },
						{ "total_perfect_win_count", player.PvpTotalPerfectWins },
						{ "total_win_count", player.PvpTotalWins },
						{ "total_lose_count", player.PvpTotalLoses },
						{ "total_defeat_count", player.PvpTotalDefeats },
						{ "alltime_best_league", best },
						{ "alltime_best_league_name", best == 0 ? string.Empty : LeagueName(best) },
						{ "alltime_best_rank", best == 0 ? 0 : PvpRank(player) },
						{ "alltime_best_win_streak", player.PvpBestWinStreak },
						{ "first_access_flg", player.PvpParty == null ? 1 : 0 },
						{ "pvp_party", player.PvpParty == null ? null : new Dictionary<string, object> { { "name", player.PvpParty.Name }, { "party_info", PvpPartyInfo(player) } } },
						{ "pvp_status", PvpStatus(now) },
						{ "pvp_join_flg", player.PvpParty == null ? 0 : 1 },
						{ "league_border_line", border },
						{ "league_change_info", change },
					} },
			};
		}

		/// <summary>The season's leagues: the player's (affiliation 1) among them, all active, and the player's place.</summary>
		[Api("/pvp/get_pvp_ranking_data.php")]
		Dictionary<string, object> GetPvpRankingData(ApiRequest request)
		{
			var player = request.Player;
			if (request.Int("pvp_id") != PvpId)
			{
				throw new ApiError(100001, "no such PvP season");
			}
			var leagues = new Dictionary<string, object>();
			for (var league = 1; league <= PvpLeagues.Length; league++)
			{
				leagues[league.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "league_name", LeagueName(league) },
					{ "affiliation", player.PvpParty != null && player.PvpLeague == league ? 1 : 0 },
					{ "active", 1 },
				};
			}
			return new Dictionary<string, object>
			{
				{ "pvp_title1", PvpTitle1 },
				{ "pvp_title2", PvpTitle2 },
				{ "player_rank", PvpRank(player) },
				{ "league_list", leagues },
			};
		}

		/// <summary>
		/// Checks a party name, less the spaces around it: none is 100007, one of more than 12
		/// characters 90505, one with a character other than letters, digits and spaces (as a
		/// player name) 90101. Replies the name as it will be kept.
		/// </summary>
		[Api("/pvp/resist_pvp_party_name.php")]
		Dictionary<string, object> ResistPvpPartyName(ApiRequest request)
		{
			var name = (request.String("party_name") ?? string.Empty).Trim();
			if (name.Length == 0)
			{
				throw new ApiError(100007, "no party name");
			}
			if (name.Length > 12)
			{
				throw new ApiError(90505, "party name too long");
			}
			if (!name.All(IsNameCharacter))
			{
				throw new ApiError(90101, "party name has a forbidden character");
			}
			return new Dictionary<string, object> { { "new_party_name", name } };
		}

		/// <summary>For tests: gives the player a new card of the master card id.</summary>
		public void GiveCard(string playerId, int masterCardId)
		{
			lock (Lock)
			{
				Players[playerId].AddCard(masterCardId, ToInt(MasterRow("MstCardStatus", "mcs_id", masterCardId)["mcs_maxlevel"]));
				SaveState();
			}
		}

		/// <summary>
		/// Saves the PvP party: five of the player's cards (p_card_id1 to 5, 0 for an empty slot),
		/// each at its position (position_id1 to 5, each of 1 to 5 once), and the slot of the
		/// leader. Saving enters the player in the season.
		/// </summary>
		[Api("/pvp/set_pvp_party_data.php")]
		Dictionary<string, object> SetPvpPartyData(ApiRequest request)
		{
			var player = request.Player;
			var party = new PvpPartyState { Name = request.String("party_name") ?? string.Empty, LeaderSlot = request.Int("leader") };
			for (var slot = 1; slot <= 5; slot++)
			{
				party.Cards[slot - 1] = request.Int("p_card_id" + slot);
				party.Positions[slot - 1] = request.Int("position_id" + slot);
				if (party.Cards[slot - 1] != 0 && !player.Cards.ContainsKey(party.Cards[slot - 1]))
				{
					throw new ApiError(100009, "not the player's card");
				}
			}
			if (party.Positions.Distinct().Count() != 5 || party.Positions.Any(position => position < 1 || position > 5)
				|| party.LeaderSlot < 1 || party.LeaderSlot > 5 || party.Cards[party.LeaderSlot - 1] == 0)
			{
				throw new ApiError(100009, "bad PvP party");
			}
			player.PvpParty = party;
			return new Dictionary<string, object>();
		}

		/// <summary>
		/// Three rivals or fewer of each kind from the player's league: those with more ranking
		/// points (upper), as many (same) and fewer (lower), the nearest first. 100016 while the
		/// player has no PvP party.
		/// </summary>
		[Api("/pvp/get_pvp_rival_list.php")]
		Dictionary<string, object> GetPvpRivalList(ApiRequest request)
		{
			var player = request.Player;
			if (player.PvpParty == null)
			{
				throw new ApiError(100016, "no PvP party");
			}
			SeedPvpRivals(player);
			var rivals = PvpPlayers().Where(other => other != player && other.PvpLeague == player.PvpLeague).ToList();
			Func<IEnumerable<PlayerState>, Dictionary<string, object>> list = players => players
				.OrderBy(other => Math.Abs(other.PvpPoint - player.PvpPoint)).Take(3)
				.ToDictionary(other => other.PlayerId, other => (object)PvpPlayerInfo(other, false));
			return new Dictionary<string, object>
			{
				{ "upper_rival_list", list(rivals.Where(other => other.PvpPoint > player.PvpPoint)) },
				{ "same_rival_list", list(rivals.Where(other => other.PvpPoint == player.PvpPoint)) },
				{ "lower_rival_list", list(rivals.Where(other => other.PvpPoint < player.PvpPoint)) },
			};
		}

		/// <summary>
		/// Starts a battle with a rival: takes PVP_BATTLE_USE_AP PvP AP (100005 when short), the
		/// items used (100006 when not owned) and the PvP item's gold (100006 when short), keeps the battle as the unfinished one, and sends both
		/// parties.
		/// </summary>
		[Api("/pvp/begin_pvp_battle.php")]
		Dictionary<string, object> BeginPvpBattle(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			PlayerState rival;
			if (player.PvpParty == null || !Players.TryGetValue(request.String("rival_player_id") ?? string.Empty, out rival) || rival.PvpParty == null || rival == player)
			{
				throw new ApiError(100016, "no such rival");
			}
			var use = PvpSettingInt("PVP_BATTLE_USE_AP");
			if (PvpAp(player, now) < use)
			{
				throw new ApiError(100005, "PvP AP short");
			}
			var battle = new PvpBattleState
			{
				RivalId = rival.PlayerId,
				PartyLevel = request.Int("player_party_lv"),
				RivalPartyLevel = request.Int("rival_party_lv"),
				Date = now,
				UsedPvpItem = request.String("use_sp_item_flg") == "1",
				PreGrade = player.Grade,
				PreGradePoint = player.GradePoint,
				PreRank = PvpRank(player),
				PrePoint = player.PvpPoint,
			};
			foreach (var item in (request.Get("use_item_list") as Dictionary<string, object> ?? new Dictionary<string, object>()))
			{
				var id = int.Parse(item.Key, CultureInfo.InvariantCulture);
				var count = int.Parse((string)item.Value, CultureInfo.InvariantCulture);
				int owned;
				if (count <= 0)
				{
					continue;
				}
				if (!player.Items.TryGetValue(id, out owned) || owned < count)
				{
					throw new ApiError(100006, "item not owned");
				}
				battle.UsedItems[id] = count;
			}
			if (battle.UsedPvpItem && player.Gold < PvpItemUseCost(player))
			{
				throw new ApiError(100006, "gold short for the PvP item");
			}
			foreach (var item in battle.UsedItems)
			{
				player.Items[item.Key] -= item.Value;
			}
			if (battle.UsedPvpItem)
			{
				player.Gold -= PvpItemUseCost(player);
				player.PvpItemUseCount++;
			}
			var interval = PvpSettingInt("PVP_BATTLE_AP_RECOVERY_INTERVAL");
			player.PvpRecoveryTime = (player.PvpRecoveryTime > now ? player.PvpRecoveryTime : now).AddSeconds(interval * use);
			player.PvpBattle = battle;
			player.TmpBattleType = 2;
			return PvpBattleReply(player, rival, battle, now);
		}

		/// <summary>The reply of BeginPvpBattle and GetPvpTmpBattle, from the battle kept.</summary>
		Dictionary<string, object> PvpBattleReply(PlayerState player, PlayerState rival, PvpBattleState battle, DateTime now)
		{
			var playerInfo = PvpPlayerInfo(player, true);
			var rivalInfo = PvpPlayerInfo(rival, true);
			return new Dictionary<string, object>
			{
				{ "pvp_info", new Dictionary<string, object>
					{
						{ "pvp_id", PvpId },
						{ "pvp_title1", PvpTitle1 },
						{ "pvp_title2", PvpTitle2 },
						// The season favours no attribute (6: none, as the lobby reads a missing bonus).
						{ "pvp_attribute_bonus", new Dictionary<string, object> { { "attribute_type", 6 }, { "attribute_strong_effect", 0 }, { "attribute_weak_effect", 0 }, { "icon_path", "" } } },
					} },
				{ "battle_info", new Dictionary<string, object> { { "background", PvpBackground }, { "time_limit", PvpTimeLimit } } },
				{ "player_info", new Dictionary<string, object>
					{
						{ "pvp_ap", PvpAp(player, now) },
						{ "next_recovery_date", Date(player.PvpRecoveryTime > now ? player.PvpRecoveryTime : now) },
						{ "pre_grade_id", battle.PreGrade },
						{ "pre_grade_point", battle.PreGradePoint },
						{ "pre_rank", battle.PreRank },
						{ "pre_ranking_point", battle.PrePoint },
						{ "rank", PvpRank(player) },
						{ "ranking_point", player.PvpPoint },
					} },
				{ "player_battle_info", playerInfo },
				{ "rival_battle_info", rivalInfo },
				{ "use_item_info", battle.UsedItems.ToDictionary(item => item.Key.ToString(CultureInfo.InvariantCulture), item => (object)new Dictionary<string, object>
					{
						{ "use_item_count", item.Value },
						{ "total_item_count", player.Items[item.Key] },
					}) },
				{ "battle_date", Date(battle.Date) },
				// The rival's way of using unison attacks (1 to 3), from its party's level against the player's.
				{ "rival_action_id", battle.RivalPartyLevel > battle.PartyLevel ? 3 : battle.RivalPartyLevel == battle.PartyLevel ? 2 : 1 },
				{ "use_pvp_item_info", battle.UsedPvpItem ? 1 : 0 },
			};
		}

		/// <summary>The unfinished battle again, for a resume; 100021 when there is none.</summary>
		[Api("/pvp/get_pvp_tmp_battle.php")]
		Dictionary<string, object> GetPvpTmpBattle(ApiRequest request)
		{
			var player = request.Player;
			PlayerState rival;
			if (player.PvpBattle == null || !Players.TryGetValue(player.PvpBattle.RivalId, out rival))
			{
				throw new ApiError(100021, "no PvP battle to resume");
			}
			return PvpBattleReply(player, rival, player.PvpBattle, Now());
		}

		/// <summary>Gives up the unfinished battle: a loss with nothing defeated.</summary>
		[Api("/pvp/retire_pvp_battle.php")]
		Dictionary<string, object> RetirePvpBattle(ApiRequest request)
		{
			var player = request.Player;
			if (player.PvpBattle == null)
			{
				throw new ApiError(100021, "no PvP battle to retire");
			}
			EndPvp(player, 0, 0);
			return new Dictionary<string, object>();
		}

		/// <summary>
		/// Ends the battle with the client's result: a perfect win (vod 2) when the player defeated
		/// PVP_BATTLE_WIN_DEFEAT_COUNT rivals, else a win (1) with more defeated than lost, or as
		/// many and more damage given than taken, else a loss (0). Ranking and grade points move by
		/// the points of the result.
		/// </summary>
		[Api("/pvp/end_pvp_battle.php")]
		Dictionary<string, object> EndPvpBattle(ApiRequest request)
		{
			var player = request.Player;
			var battle = player.PvpBattle;
			if (battle == null || request.String("rival_player_id") != battle.RivalId)
			{
				throw new ApiError(100021, "no such PvP battle");
			}
			var defeat = request.Int("battle_result", "defeat_count");
			var down = request.Int("battle_result", "down_count");
			var need = PvpSettingInt("PVP_BATTLE_WIN_DEFEAT_COUNT");
			var vod = defeat >= need ? 2 : down >= need ? 0 : defeat > down ? 1 : defeat < down ? 0
				: request.Int("battle_result", "total_give_damage") > request.Int("battle_result", "total_receive_damage") ? 1 : 0;
			var basePoint = vod == 2 ? PvpPerfectWinPoint : vod == 1 ? PvpWinPoint : PvpLosePoint;
			var change = EndPvp(player, vod, defeat);

			var limit = ToInt(MasterRow("MstSettingParams", "sp_key", "PLAYER_LIMIT_GRADE_ID")["sp_value"]);
			var next = MasterRow("MstGrade", "mgr_id", player.Grade + 1);
			return new Dictionary<string, object>
			{
				{ "vod", vod },
				{ "grade_result", new Dictionary<string, object>
					{
						{ "pre_grade_id", battle.PreGrade },
						{ "pre_grade_point", battle.PreGradePoint },
						{ "new_grade_id", player.Grade != battle.PreGrade ? player.Grade : 0 },
						{ "total_grade_point", player.GradePoint },
						{ "next_grade_point", player.Grade >= limit || next == null ? 0 : ToInt(next["mgr_point"]) - player.GradePoint },
					} },
				{ "ranking_result", new Dictionary<string, object> { { "new_rank", PvpRank(player) }, { "new_ranking_point", player.PvpPoint } } },
				{ "point_result", new Dictionary<string, object>
					{
						{ "base_point", basePoint },
						{ "defeat_count", defeat },
						{ "down_count", down },
						{ "grade_bonus", 1f },
						{ "rank_bonus", 1f },
						{ "league_bonus", 1f },
						// No campaign runs in the season.
						{ "campaign_bonus", 0f },
						{ "change_point", change },
					} },
			};
		}

		/// <summary>
		/// Counts the battle's result (vod as EndPvpBattle gives it) and keeps it in the history:
		/// ranking points move (never below 0), a league's border passed moves the league, and the
		/// points count for the grade (MstGrade), up or down. Returns the points changed.
		/// </summary>
		int EndPvp(PlayerState player, int vod, int defeat)
		{
			var change = (vod == 2 ? PvpPerfectWinPoint : vod == 1 ? PvpWinPoint : PvpLosePoint) + (vod == 0 ? 0 : defeat * PvpDefeatPoint);
			change = Math.Max(change, -player.PvpPoint);
			player.PvpPoint += change;
			player.PvpDefeats += defeat;
			player.PvpTotalDefeats += defeat;
			player.GradePoint = Math.Max(0, player.GradePoint + change);
			if (vod == 0)
			{
				player.PvpLoses++;
				player.PvpTotalLoses++;
				player.PvpWinStreak = 0;
				while (MasterRow("MstGrade", "mgr_id", player.Grade - 1) != null && player.GradePoint < ToInt(MasterRow("MstGrade", "mgr_id", player.Grade)["mgr_point"]))
				{
					player.Grade--;
				}
			}
			else
			{
				if (vod == 2) { player.PvpPerfectWins++; player.PvpTotalPerfectWins++; }
				else { player.PvpWins++; player.PvpTotalWins++; }
				player.PvpWinStreak++;
				player.PvpBestWinStreak = Math.Max(player.PvpBestWinStreak, player.PvpWinStreak);
				var limit = ToInt(MasterRow("MstSettingParams", "sp_key", "PLAYER_LIMIT_GRADE_ID")["sp_value"]);
				Dictionary<string, object> next;
				while (player.Grade < limit && (next = MasterRow("MstGrade", "mgr_id", player.Grade + 1)) != null && player.GradePoint >= ToInt(next["mgr_point"]))
				{
					player.Grade++;
				}
			}
			var league = Math.Max(1, Math.Min(PvpLeagues.Length, (player.PvpPoint - 1000) / PvpLeaguePoints + 1));
			if (player.PvpPoint < 1000)
			{
				league = 1;
			}
			if (league != player.PvpLeague)
			{
				player.PvpPrevLeague = player.PvpLeague;
				player.PvpLeagueChange = league > player.PvpLeague ? 3 : 1;
				player.PvpLeague = league;
			}
			player.PvpHistory.Add(new PvpHistoryState { RivalId = player.PvpBattle.RivalId, Status = vod == 0 ? 0 : 1, Date = player.PvpBattle.Date, League = player.PvpLeague });
			player.PvpBattle = null;
			player.TmpBattleType = 0;
			return change;
		}

		/// <summary>The player's PvP battles, newest first, with the rival as it is now; 100022 when there are none.</summary>
		[Api("/pvp/get_pvp_battle_history.php")]
		Dictionary<string, object> GetPvpBattleHistory(ApiRequest request)
		{
			var player = request.Player;
			if (player.PvpHistory.Count == 0)
			{
				throw new ApiError(100022, "no PvP history");
			}
			var list = new Dictionary<string, object>();
			var index = 0;
			foreach (var history in Enumerable.Reverse(player.PvpHistory))
			{
				PlayerState rival;
				if (!Players.TryGetValue(history.RivalId, out rival))
				{
					continue;
				}
				CardState leader;
				rival.Cards.TryGetValue(rival.PvpParty.Cards[rival.PvpParty.LeaderSlot - 1], out leader);
				list[(++index).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "player_id", ToInt(rival.PlayerId) },
					{ "status", history.Status },
					{ "battle_date", Date(history.Date) },
					{ "league_id", history.League },
					{ "league_name", LeagueName(history.League) },
					{ "player_info", new Dictionary<string, object>
						{
							{ "player_name", rival.Name },
							{ "grade_id", rival.Grade },
							{ "grade_point", rival.GradePoint },
							{ "rank", PvpRank(rival) },
							{ "ranking_point", rival.PvpPoint },
							{ "win_count", rival.PvpWins },
							{ "perfect_win_count", rival.PvpPerfectWins },
							{ "lose_count", rival.PvpLoses },
							{ "party_name", rival.PvpParty.Name },
							{ "party_lv", PvpPartyLevel(rival) },
						} },
					{ "leader_info", new Dictionary<string, object>
						{
							{ "card_id", leader.MasterCardId },
							{ "level", leader.Level },
							{ "max_level", leader.MaxLevel },
							{ "exp", leader.Exp },
							{ "sp_skill_lv", leader.SkillLevel },
						} },
				};
			}
			return new Dictionary<string, object> { { "battle_history_list", list } };
		}

		/// <summary>For tests: opens PvP to the player, as clearing the quest that unlocks it does.</summary>
		public void UnlockPvp(string playerId)
		{
			lock (Lock)
			{
				Players[playerId].PvpUnlocked = true;
				SaveState();
			}
		}

		/// <summary>For tests: moves the player to a league, as the season's league change does; the lobby is told once.</summary>
		public void MovePvpLeague(string playerId, int league)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				player.PvpPrevLeague = player.PvpLeague;
				player.PvpLeagueChange = league > player.PvpLeague ? 3 : league < player.PvpLeague ? 1 : 2;
				player.PvpLeague = league;
				player.PvpPoint = 1000 + (league - 1) * PvpLeaguePoints;
				SaveState();
			}
		}

		/// <summary>For tests: spends the player's PvP AP, as battles do.</summary>
		public void SpendPvpAp(string playerId)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				player.PvpRecoveryTime = Now().AddSeconds(PvpSettingInt("PVP_BATTLE_AP_RECOVERY_INTERVAL") * PvpSettingInt("PVP_MAX_BATTLE_AP"));
				SaveState();
			}
		}

		/// <summary>For tests: the player's PvP party (name, leader slot, then player card ids by slot), league, ranking points, battles fought, the unfinished battle's type, PvP item uses, stones and gold.</summary>
		public string[] PvpSummary(string playerId)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				var party = player.PvpParty == null ? new string[0]
					: new[] { player.PvpParty.Name, player.PvpParty.LeaderSlot.ToString(CultureInfo.InvariantCulture) }.Concat(player.PvpParty.Cards.Select(id => id.ToString(CultureInfo.InvariantCulture)));
				return party.Concat(new[] { "league " + player.PvpLeague, "point " + player.PvpPoint, "battles " + player.PvpHistory.Count, "tmp " + player.TmpBattleType,
					"items " + player.PvpItemUseCount, "stones " + player.Stones, "gold " + player.Gold }).ToArray();
			}
		}
	}
}
