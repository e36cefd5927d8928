// Stand-in game server: the /quest API of the quest screen (the player's areas).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MiniJSON;

namespace GameServer
{
	public partial class Server
	{
		List<Dictionary<string, object>> areas;

		/// <summary>
		/// The areas of the quest screen, from data/Areas.json (no client master table holds them):
		/// area_id (the client's area manager id), world_id, category (1 story, 2 event, 3 defense:
		/// the area that the vampires attack in a defense, with its enemy_type, difficulity and the
		/// gold of its release_cost; its quests' difficulity is 0), the name,
		/// recommended rank and background the area list sends, its chapter on the map (chapter_id,
		/// chapter, prefecture_name), open_area_id (the area whose quests, all cleared, open this
		/// one; 0 for an area open from the start), the time it is open and its quests (id, name,
		/// difficulty, attribute bits, an optional field_effect). The quest
		/// screen needs an open event area: its event wheel starts on the last one, and fails with none.
		/// </summary>
		List<Dictionary<string, object>> Areas()
		{
			if (areas == null)
			{
				var file = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data"), "Areas.json");
				areas = ((List<object>)Json.Deserialize(File.ReadAllText(file, Encoding.UTF8))).Cast<Dictionary<string, object>>().ToList();
			}
			return areas;
		}

		static IEnumerable<int> QuestIds(Dictionary<string, object> area)
		{
			return ((List<object>)area["quests"]).Select(quest => ToInt(((Dictionary<string, object>)quest)["quest_id"]));
		}

		/// <summary>Whether the player has cleared every quest of the area.</summary>
		bool IsAreaCleared(PlayerState player, int areaId)
		{
			var area = Areas().FirstOrDefault(row => ToInt(row["area_id"]) == areaId);
			return area != null && QuestIds(area).All(player.ClearedQuests.Contains);
		}

		/// <summary>An area is open to the player inside its time once the area that opens it is cleared.</summary>
		bool IsAreaOpen(PlayerState player, Dictionary<string, object> area, DateTime now)
		{
			var openAreaId = ToInt(area["open_area_id"]);
			return ParseDate(area["open_datetime"]) <= now && now <= ParseDate(area["close_datetime"])
				&& (openAreaId == 0 || IsAreaCleared(player, openAreaId));
		}

		static DateTime ParseDate(object text)
		{
			return DateTime.ParseExact((string)text, DateFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>How long the attack of vampires called by the player lasts, and how long after a defense the player may still recover its area.</summary>
		public TimeSpan VampireCallDefense = TimeSpan.FromHours(1);
		public TimeSpan DefenseRecovery = TimeSpan.FromHours(3);

		/// <summary>Areas.json's category of a defense area (the client's AreaCategory.Defense).</summary>
		const int DefenseCategory = 3;

		/// <summary>The defense areas open to the player: the vampires attack them in each defense.</summary>
		IEnumerable<Dictionary<string, object>> DefenseAreas(PlayerState player, DateTime now)
		{
			return Areas().Where(row => ToInt(row["category"]) == DefenseCategory && IsAreaOpen(player, row, now));
		}

		/// <summary>
		/// The defense under way: the latest of today's scheduled periods and the vampires' call
		/// whose defense or recovery time holds now, and which the player has not ended.
		/// </summary>
		bool DefenseUnderWay(PlayerState player, DateTime now, out DateTime start, out DateTime end)
		{
			var periods = player.DefenseSchedule.Select(period => new[] { now.Date + period.Start, now.Date + period.End }).ToList();
			if (player.VampireCallTime != default(DateTime))
			{
				periods.Add(new[] { player.VampireCallTime, player.VampireCallTime + VampireCallDefense });
			}
			var current = periods.Where(period => period[0] <= now && now < period[1] + DefenseRecovery && period[0] > player.DefenseEnded).OrderBy(period => period[0]).LastOrDefault();
			start = current != null ? current[0] : default(DateTime);
			end = current != null ? current[1] : default(DateTime);
			return current != null;
		}

		static Dictionary<string, object> World(Dictionary<string, object> worlds, Dictionary<string, object> area)
		{
			var worldKey = Convert.ToString(area["world_id"], CultureInfo.InvariantCulture);
			object world;
			if (!worlds.TryGetValue(worldKey, out world))
			{
				worlds[worldKey] = world = new Dictionary<string, object> { { "defense_area", new Dictionary<string, object>() } };
			}
			return (Dictionary<string, object>)world;
		}

		// An area's place on the map: its chapter's map area, chapter and prefecture.
		static Dictionary<string, object> MapAreaInfo(Dictionary<string, object> area)
		{
			return new Dictionary<string, object>
			{
				{ "area_id", area["chapter_id"] },
				{ "chapter", area["chapter"] },
				{ "prefecture_name", area["prefecture_name"] },
			};
		}

		/// <summary>
		/// The player's open areas by world, then by category ("1" story, "2" event), then by area
		/// id, each world with its defense areas beside them while a defense is under way (status 1
		/// in its defense time, 2 in its recovery time). An area is new (new_flg) until a quest of it
		/// is cleared; new_area_flg tells that an area is listed for the first time. The vampires
		/// can be called while no defense is under way and a defense area is open.
		/// </summary>
		[Api("/quest/get_user_area_list.php")]
		Dictionary<string, object> GetUserAreaList(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var worlds = new Dictionary<string, object>();
			var newArea = false;
			foreach (var area in Areas().Where(row => ToInt(row["category"]) != DefenseCategory && IsAreaOpen(player, row, now)))
			{
				var areaId = ToInt(area["area_id"]);
				var quests = QuestIds(area).ToList();
				var cleared = quests.Count(player.ClearedQuests.Contains);
				newArea |= player.KnownAreas.Add(areaId);

				var world = World(worlds, area);
				var categoryKey = Convert.ToString(area["category"], CultureInfo.InvariantCulture);
				object category;
				if (!((Dictionary<string, object>)world).TryGetValue(categoryKey, out category))
				{
					((Dictionary<string, object>)world)[categoryKey] = category = new Dictionary<string, object>();
				}
				((Dictionary<string, object>)category)[areaId.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "area_name", area["area_name"] },
					{ "recommend_rank", area["recommend_rank"] },
					{ "open_datetime", area["open_datetime"] },
					{ "close_datetime", area["close_datetime"] },
					{ "open_view_datetime", area["open_datetime"] },
					{ "close_view_datetime", area["close_datetime"] },
					{ "background_img", area["background_img"] },
					{ "campaign_info", new Dictionary<string, object> { { "campaign_id", 0 }, { "campaign_value", 0 } } },
					{ "map_area_info", MapAreaInfo(area) },
					{ "new_flg", cleared == 0 ? 1 : 0 },
					{ "quest_count", quests.Count },
					{ "clear_quest_count", cleared },
					{ "area_type", 0 },
					{ "clear_flg", cleared == quests.Count ? 1 : 0 },
				};
			}
			DateTime start, end;
			var underWay = DefenseUnderWay(player, now, out start, out end);
			foreach (var area in DefenseAreas(player, now).Where(row => underWay))
			{
				var quests = QuestIds(area).ToList();
				var cleared = quests.Count(player.ClearedQuests.Contains);
				((Dictionary<string, object>)World(worlds, area)["defense_area"])[Convert.ToString(area["area_id"], CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "enemy_type", area["enemy_type"] },
					{ "difficulity", area["difficulity"] },
					{ "name", area["area_name"] },
					{ "recommend_rank", area["recommend_rank"] },
					{ "background_img", area["background_img"] },
					{ "campaign_info", new Dictionary<string, object> { { "campaign_id", 0 }, { "campaign_value", 0 } } },
					{ "map_area_info", MapAreaInfo(area) },
					{ "new_flg", cleared == 0 ? 1 : 0 },
					{ "status", now < end ? 1 : 2 },
					{ "defense_start_date", Date(start) },
					{ "defense_end_date", Date(end) },
					{ "recover_start_date", Date(end) },
					{ "recover_end_date", Date(end + DefenseRecovery) },
					{ "quest_count", quests.Count },
					{ "cleared_quest_count", cleared },
					{ "release_cost", area["release_cost"] },
				};
			}
			var direction = new Dictionary<string, object> { { "direction_status", player.DefenseDirection }, { "direction_area_id", player.DefenseDirectionArea } };
			player.DefenseDirection = player.DefenseDirectionArea = 0;
			return new Dictionary<string, object>
			{
				{ "user_area_list", worlds },
				{ "new_area_flg", newArea ? 1 : 0 },
				{ "defense_status", direction },
				{ "vampire_call_flg", !underWay && DefenseAreas(player, now).Any() ? 1 : 0 },
			};
		}

		/// <summary>
		/// The quests of an open area, or of a defense area while its defense is under way (else
		/// 90752: the quest is over), each with its state for the player: cleared (clear_count 1) or
		/// new, its AP cost and enemy count from its battle stage (Battle.cs); per difficulty the
		/// share of quests cleared (area_rate, in percent) and the area's recommended rank; the
		/// area's status (0 open, 1 in defense, 2 in recovery). Quest fields that data/Areas.json
		/// leaves out are 0.
		/// </summary>
		[Api("/quest/get_user_quest_list.php")]
		Dictionary<string, object> GetUserQuestList(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var areaId = request.Int("area_manager_id");
			var area = Areas().FirstOrDefault(row => ToInt(row["area_id"]) == areaId);
			DateTime start, end = default(DateTime);
			var defense = area != null && ToInt(area["category"]) == DefenseCategory;
			if (area == null || !IsAreaOpen(player, area, now) || defense && !DefenseUnderWay(player, now, out start, out end))
			{
				throw new ApiError(90752, "the area is not open");
			}
			var quests = ((List<object>)area["quests"]).Cast<Dictionary<string, object>>().ToList();
			var list = new List<object>();
			foreach (var quest in quests)
			{
				var cleared = player.ClearedQuests.Contains(ToInt(quest["quest_id"]));
				var stage = Stage(ToInt(quest["quest_id"]));
				list.Add(new Dictionary<string, object>
				{
					{ "quest_id", quest["quest_id"] },
					{ "difficulity", quest["difficulity"] },
					{ "quest_name", quest["quest_name"] },
					{ "attribute", QuestValue(quest, "attribute") },
					{ "cond_id", QuestValue(quest, "cond_id") },
					{ "cond_param", QuestValue(quest, "cond_param") },
					{ "consume_stamina", stage["ap"] },
					{ "arrival_enemy_count", ((List<object>)stage["enemies"]).Count },
					{ "best_value", cleared ? 1 : 0 },
					{ "clear_count", cleared ? 1 : 0 },
					{ "new_flg", cleared ? 0 : 1 },
					{ "clear_limit", 0 },
					{ "enabled", 1 },
					{ "field_effect", quest.ContainsKey("field_effect") ? quest["field_effect"] : null },
				});
				if (!cleared && InTutorial(player))
				{
					break;
				}
			}
			var rates = new Dictionary<string, object>();
			var ranks = new Dictionary<string, object>();
			foreach (var group in quests.GroupBy(quest => ToInt(quest["difficulity"])))
			{
				var key = group.Key.ToString(CultureInfo.InvariantCulture);
				rates[key] = group.Count(quest => player.ClearedQuests.Contains(ToInt(quest["quest_id"]))) * 100 / group.Count();
				ranks[key] = area["recommend_rank"];
			}
			return new Dictionary<string, object>
			{
				{ "area_status", !defense ? 0 : now < end ? 1 : 2 },
				{ "user_quest_list", new Dictionary<string, object>
					{
						{ "quest_list", list },
						{ "area_rate", rates },
						{ "recommend_rank", ranks },
					} },
			};
		}

		static int QuestValue(Dictionary<string, object> quest, string name)
		{
			return quest.ContainsKey(name) ? ToInt(quest[name]) : 0;
		}

		/// <summary>
		/// The players who can support a quest, by player id, each with the leader of its selected
		/// party (none while the player has no such card): the player's friends, and the other
		/// players of the server; for a player in the tutorial the tutorial's supporter alone.
		/// </summary>
		[Api("/quest/get_supporter_list.php")]
		Dictionary<string, object> GetSupporterList(ApiRequest request)
		{
			var friends = new Dictionary<string, object>();
			var others = new Dictionary<string, object>();
			foreach (var other in InTutorial(request.Player) ? new[] { TutorialSupporter() } : Players.Values.Where(other => other != request.Player))
			{
				var supporter = Supporter(other);
				if (supporter != null)
				{
					(request.Player.Friends.Contains(other.PlayerId) ? friends : others)[other.PlayerId] = supporter;
				}
			}
			return new Dictionary<string, object>
			{
				{ "supporter_list", new Dictionary<string, object>
					{
						{ "friend_supporter_list", friends },
						{ "other_supporter_list", others },
					} },
			};
		}

		/// <summary>
		/// The tutorial's supporter, no player of the server: its id is MstSettingParams'
		/// TUTORIAL_SUPPORTER_PID, and the master's first card leads its party.
		/// </summary>
		PlayerState TutorialSupporter()
		{
			var player = new PlayerState { PlayerId = Setting("TUTORIAL_SUPPORTER_PID").ToString(CultureInfo.InvariantCulture), Name = "支援兵", LastLoginTime = Now() };
			var info = Master("MstCardInfo").First();
			var card = player.AddCard(ToInt(info["mci_id"]), ToInt(MasterRow("MstCardStatus", "mcs_id", info["mci_id"])["mcs_maxlevel"]));
			player.Parties.Add(1, new PartyState { Id = 1, Selected = true, Leader = card.Id });
			return player;
		}

		/// <summary>A supporter entry of the player: its selected party's leader card; null without one.</summary>
		static Dictionary<string, object> Supporter(PlayerState player)
		{
			var party = player.Parties.Values.FirstOrDefault(row => row.Selected);
			CardState card;
			if (party == null || !player.Cards.TryGetValue(party.Leader, out card))
			{
				return null;
			}
			return new Dictionary<string, object>
			{
				{ "player_name", player.Name },
				{ "player_level", player.Level },
				{ "player_grade", player.Grade },
				{ "last_login_date", Date(player.LastLoginTime) },
				{ "leader_card_id", card.MasterCardId },
				{ "card_level", card.Level },
				{ "card_max_level", card.MaxLevel },
				{ "card_exp", card.Exp },
				{ "card_special_skill_level", card.SkillLevel },
				{ "point", 0 },
			};
		}

		/// <summary>
		/// Pays gold for do_type 1, the release of the defense area defense_area_id from the
		/// defense under way: the area's release_cost (91005 with too little gold; 90752 with no
		/// such defense). The defense is then over, and the quest screen shows the area defended
		/// (in its defense time) or recaptured.
		/// </summary>
		[Api("/exchange/exchange_gold.php")]
		Dictionary<string, object> ExchangeGold(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var areaId = request.Int("defense_area_id");
			if (request.Int("do_type") != 1)
			{
				throw new ApiError(90002, "unknown do_type");
			}
			DateTime start, end;
			var area = DefenseAreas(player, now).FirstOrDefault(row => ToInt(row["area_id"]) == areaId);
			if (area == null || !DefenseUnderWay(player, now, out start, out end))
			{
				throw new ApiError(90752, "no defense of the area");
			}
			if (player.Gold < ToInt(area["release_cost"]))
			{
				throw new ApiError(91005, "gold short");
			}
			player.Gold -= ToInt(area["release_cost"]);
			player.DefenseEnded = start;
			player.DefenseDirection = now < end ? 1 : 2;
			player.DefenseDirectionArea = areaId;
			return new Dictionary<string, object> { { "total_gold", player.Gold } };
		}

		/// <summary>For tests: the player's defense schedule is dropped, and with ago the player called the vampires that long ago.</summary>
		public void SetVampireCall(string playerId, TimeSpan? ago)
		{
			lock (Lock)
			{
				Players[playerId].DefenseSchedule.Clear();
				Players[playerId].VampireCallTime = ago == null ? default(DateTime) : Now() - ago.Value;
				SaveState();
			}
		}

		/// <summary>For tests: marks the quests cleared for the player.</summary>
		public void ClearQuests(string playerId, params int[] questIds)
		{
			lock (Lock)
			{
				Players[playerId].ClearedQuests.UnionWith(questIds);
				SaveState();
			}
		}

		/// <summary>For tests: the quest, party, supporter and doping items (501001) of the player's battle under way; null for none.</summary>
		public int[] QuestBattleStart(string playerId)
		{
			lock (Lock)
			{
				var battle = Players[playerId].QuestBattle;
				if (battle == null)
				{
					return null;
				}
				int items;
				battle.Items.TryGetValue(501001, out items);
				return new[] { battle.QuestId, battle.PartyId, battle.SupporterId, items };
			}
		}
	}
}
