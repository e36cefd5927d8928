// Stand-in game server: the quest battle API (begin, retire, end) and the stages it plays.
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
		Dictionary<string, object> battles;

		/// <summary>
		/// The quest battles, from data/Battles.json (no client master table holds them): "stages"
		/// by quest_id, each with its AP cost, the player exp, grade points and drops of a win, the
		/// stage_info fields that BeginBattle sends and its enemies in the order they come, as ids of
		/// "enemies", the enemy_info rows (the attack's six sides as front1 ... behind2).
		/// </summary>
		Dictionary<string, object> Battles()
		{
			if (battles == null)
			{
				var file = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data"), "Battles.json");
				battles = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(file, Encoding.UTF8));
			}
			return battles;
		}

		Dictionary<string, object> Stage(int questId)
		{
			var stage = ((List<object>)Battles()["stages"]).Cast<Dictionary<string, object>>().FirstOrDefault(row => ToInt(row["quest_id"]) == questId);
			if (stage == null)
			{
				throw new ApiError(1, "no quest " + questId);
			}
			return stage;
		}

		/// <summary>
		/// Starts a battle of the quest with the player's party, supporter and items: the player
		/// pays the quest's AP and the items, the server keeps the battle as the one under way, and
		/// answers with the stage, its enemies in order, the party, the supporter (another player's
		/// leader card, or the tutorial's supporter's) and the player's AP after paying.
		/// </summary>
		[Api("/quest/begin_battle.php")]
		Dictionary<string, object> BeginBattle(ApiRequest request)
		{
			var player = request.Player;
			var battle = new QuestBattleState
			{
				QuestId = request.Int("quest_id"),
				AreaManagerId = request.Int("area_manager_id"),
				AreaType = request.Int("area_type"),
				PartyId = request.Int("party_id"),
				SupporterId = request.Int("supporter_id"),
			};
			var stage = Stage(battle.QuestId);
			PartyState party;
			if (!player.Parties.TryGetValue(battle.PartyId, out party) || party.Leader == 0)
			{
				throw new ApiError(1, "no party " + battle.PartyId);
			}
			var items = request.Get("item_list") as Dictionary<string, object>;
			if (items != null)
			{
				foreach (var item in items)
				{
					var id = int.Parse(item.Key, CultureInfo.InvariantCulture);
					var count = ToInt(item.Value);
					int owned;
					if (count <= 0)
					{
						continue;
					}
					if (!player.Items.TryGetValue(id, out owned) || owned < count)
					{
						throw new ApiError(1, "not enough of item " + id);
					}
					battle.Items[id] = count;
				}
			}

			// AP: what is above MaxAP goes first, then RecoveryTime moves on by one interval a point spent.
			var now = Now();
			var interval = Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME");
			var cost = ToInt(stage["ap"]);
			var ap = player.ApAt(now, interval);
			if (ap < cost)
			{
				throw new ApiError(1, "not enough AP");
			}
			var over = Math.Max(0, Math.Min(cost, ap - player.MaxAP));
			player.ApOver -= over;
			cost -= over;
			player.RecoveryTime = (player.RecoveryTime > now ? player.RecoveryTime : now).AddSeconds(cost * interval);
			foreach (var item in battle.Items)
			{
				player.Items[item.Key] -= item.Value;
			}
			player.QuestBattle = battle;
			player.TmpBattleType = 1;
			return BattleInfo(player, battle, now, interval);
		}

		/// <summary>The reply of BeginBattle for the battle under way.</summary>
		Dictionary<string, object> BattleInfo(PlayerState player, QuestBattleState battle, DateTime now, int interval)
		{
			var stage = Stage(battle.QuestId);
			var party = player.Parties[battle.PartyId];
			var enemyRows = ((List<object>)Battles()["enemies"]).Cast<Dictionary<string, object>>().ToList();
			var enemies = new Dictionary<string, object>();
			foreach (var enemyId in ((List<object>)stage["enemies"]).Select(ToInt))
			{
				var row = enemyRows.First(e => ToInt(e["enemy_id"]) == enemyId);
				enemies[(enemies.Count + 1).ToString(CultureInfo.InvariantCulture)] = EnemyInfo(row);
			}
			var useItems = new Dictionary<string, object>();
			foreach (var item in battle.Items)
			{
				useItems[item.Key.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "use_item_count", item.Value },
					{ "total_item_count", player.Items[item.Key] },
				};
			}
			var reply = new Dictionary<string, object>
			{
				{ "quest_id", battle.QuestId },
				{ "area_manager_id", battle.AreaManagerId },
				{ "area_type", battle.AreaType },
				{ "enemy_info", enemies },
				{ "stage_info", new Dictionary<string, object>
					{
						{ "name", stage["name"] },
						{ "way", stage["way"] },
						{ "start_point", stage["start_point"] },
						{ "boss_flag", stage["boss_flag"] },
						{ "lose_grade_point", stage["lose_grade_point"] },
						{ "battle_background_img", stage["battle_background_img"] },
						{ "lose_ranking_point", stage["lose_ranking_point"] },
						{ "prologue_scenario_path", InTutorial(player) ? stage["prologue_scenario_path"] : "" },
						{ "epilogue_scenario_path", InTutorial(player) ? stage["epilogue_scenario_path"] : "" },
					} },
				{ "player_info", new Dictionary<string, object>
					{
						{ "ap", player.ApAt(now, interval) },
						{ "recovery_time", Date(player.RecoveryTime) },
						{ "grade_id", player.Grade },
						{ "grade_point", player.GradePoint },
					} },
				{ "party_info", new Dictionary<string, object>
					{
						{ "party_id", party.Id },
						{ "party_name", party.Name },
						{ "leader_id", party.Leader },
						{ "member_id1", party.Member1 },
						{ "member_id2", party.Member2 },
						{ "member_id3", party.Member3 },
						{ "member_id4", party.Member4 },
					} },
				{ "use_item_info", useItems },
			};
			var supporter = InTutorial(player) && battle.SupporterId == Setting("TUTORIAL_SUPPORTER_PID") ? TutorialSupporter() : null;
			var supporterInfo = supporter != null || battle.SupporterId > 0 && Players.TryGetValue(battle.SupporterId.ToString(CultureInfo.InvariantCulture), out supporter) ? Supporter(supporter) : null;
			if (supporterInfo != null)
			{
				supporterInfo["player_id"] = battle.SupporterId;
				supporterInfo["friend_flag"] = player.Friends.Contains(battle.SupporterId.ToString(CultureInfo.InvariantCulture)) ? 1 : 0;
				reply["supporter_info"] = supporterInfo;
			}
			return reply;
		}

		static Dictionary<string, object> EnemyInfo(Dictionary<string, object> row)
		{
			var attacks = new Dictionary<string, object>();
			foreach (var attack in ((List<object>)row["attacks"]).Cast<Dictionary<string, object>>())
			{
				attacks[(attacks.Count + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "attack_weight", attack["attack_weight"] },
					{ "attack_rate", attack["attack_rate"] },
					{ "attack_hit", attack["attack_hit"] },
					{ "attack_attribute", attack["attack_attribute"] },
					{ "attack_flont1", attack["front1"] },
					{ "attack_flont2", attack["front2"] },
					{ "attack_side1", attack["side1"] },
					{ "attack_side2", attack["side2"] },
					{ "attack_behind1", attack["behind1"] },
					{ "attack_behind2", attack["behind2"] },
					{ "attack_change_rate", attack["attack_change_rate"] },
					{ "attack_special_flag", 0 },
					{ "attack_special_voice_key", string.Empty },
					{ "attack_motion_key", attack["attack_motion_key"] },
				};
			}
			var info = new Dictionary<string, object>();
			foreach (var key in new[] { "enemy_id", "name", "level", "race", "attribute", "attack", "defense", "recover", "hitpoint", "agility", "vitality", "icon",
				"voice_key", "drop_item_rank", "drop_gold", "drop_card_exp", "sortie_wait_time" })
			{
				info[key] = row[key];
			}
			info["attack_info"] = attacks;
			info["move_attack_info"] = new Dictionary<string, object>
			{
				{ "move_attack_time", row["move_attack_time"] },
				{ "move_attack_rate", row["move_attack_rate"] },
				{ "move_attack_move_distance", row["move_attack_move_distance"] },
			};
			foreach (var motion in new[] { "sortie", "wait", "charge", "move", "down", "death" })
			{
				info[motion + "_motion_key"] = motion;
			}
			return info;
		}

		/// <summary>
		/// Ends the battle under way as a win: the quest is cleared (PvpUnlockQuest's clear opens
		/// PvP), the player gets the stage's exp (levelling up by MstPlayerLevel up to
		/// PLAYER_LIMIT_LEVEL, with AP filled to the new maximum), the gold and card exp that the
		/// defeated enemies (confirm_params[enemy_info], enemy ids by order) drop, the stage's drops
		/// (drop_cards join the card box, drop_items the items) and its grade_point, which counts for
		/// the grade (MstGrade) up to PLAYER_LIMIT_GRADE_ID.
		/// </summary>
		[Api("/quest/end_battle.php")]
		Dictionary<string, object> EndBattle(ApiRequest request)
		{
			var player = request.Player;
			var battle = player.QuestBattle;
			if (battle == null || battle.QuestId != request.Int("quest_id"))
			{
				throw new ApiError(90428, "no battle under way");
			}
			var stage = Stage(battle.QuestId);
			var enemyRows = ((List<object>)Battles()["enemies"]).Cast<Dictionary<string, object>>().ToList();
			var defeated = request.Get("confirm_params", "enemy_info") as Dictionary<string, object>;
			var drops = (defeated ?? new Dictionary<string, object>()).Values
				.Select(id => enemyRows.First(e => ToInt(e["enemy_id"]) == ToInt(id))).ToList();
			var exp = ToInt(stage["exp"]);
			var gold = drops.Sum(e => ToInt(e["drop_gold"]));
			var cardExp = drops.Sum(e => ToInt(e["drop_card_exp"]));

			var now = Now();
			var interval = Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME");
			var level = player.Level;
			player.Exp += exp;
			player.Gold += gold;
			player.CardExp += cardExp;
			var levels = Master("MstPlayerLevel").Where(row => ToInt(row["mpl_level"]) <= Setting("PLAYER_LIMIT_LEVEL")).ToList();
			foreach (var row in levels.Where(row => ToInt(row["mpl_level"]) > level && ToInt(row["mpl_exp"]) <= player.Exp))
			{
				player.Level = ToInt(row["mpl_level"]);
				player.MaxAP = ToInt(row["mpl_ap"]);
				player.PartyCost = ToInt(row["mpl_cost"]);
				player.RecoveryTime = now;
			}
			var next = levels.FirstOrDefault(row => ToInt(row["mpl_level"]) == player.Level + 1);
			var gradePoint = ToInt(stage["grade_point"]);
			var grade = player.Grade;
			var gradeLimit = Setting("PLAYER_LIMIT_GRADE_ID");
			Dictionary<string, object> nextGrade;
			player.GradePoint += gradePoint;
			while (player.Grade < gradeLimit && (nextGrade = MasterRow("MstGrade", "mgr_id", player.Grade + 1)) != null && player.GradePoint >= ToInt(nextGrade["mgr_point"]))
			{
				player.Grade++;
			}
			var playerInfo = new Dictionary<string, object>
			{
				{ "exp", exp },
				{ "total_exp", player.Exp },
				{ "next_level_exp", next == null ? player.Exp : ToInt(next["mpl_exp"]) },
				{ "card_exp", cardExp },
				{ "total_card_exp", player.CardExp },
				{ "gold", gold },
				{ "total_gold", player.Gold },
				{ "grade_point", gradePoint },
				{ "total_grade_point", player.GradePoint },
				{ "next_grade_point", player.GradePoint },
			};
			if (player.Level != level)
			{
				playerInfo["level_up_info"] = new Dictionary<string, object>
				{
					{ "new_level", player.Level },
					{ "new_ap", player.ApAt(now, interval) },
					{ "new_max_ap", player.MaxAP },
					{ "new_party_cost", player.PartyCost },
					{ "recovery_time", Date(player.RecoveryTime) },
				};
			}
			if (player.Grade != grade)
			{
				playerInfo["grade_level_up_info"] = new Dictionary<string, object> { { "new_grade_id", player.Grade } };
			}
			var dropCards = new Dictionary<string, object>();
			foreach (var cardId in ((List<object>)stage["drop_cards"]).Select(ToInt))
			{
				var isNew = player.Cards.Values.All(c => c.MasterCardId != cardId);
				var card = player.AddCard(cardId, ToInt(MasterRow("MstCardStatus", "mcs_id", cardId)["mcs_maxlevel"]));
				dropCards[(dropCards.Count + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "card_id", card.Id },
					{ "mt_card_id", cardId },
					{ "exp", card.Exp },
					{ "level", card.Level },
					{ "max_level", card.MaxLevel },
					{ "special_skill_level", card.SkillLevel },
					{ "protect_flag", 0 },
					{ "new_flag", isNew ? 1 : 0 },
				};
			}
			var dropItems = new Dictionary<string, object>();
			foreach (var item in ((List<object>)stage["drop_items"]).Cast<Dictionary<string, object>>())
			{
				var id = ToInt(item["item_id"]);
				int owned;
				player.Items.TryGetValue(id, out owned);
				player.Items[id] = owned + ToInt(item["count"]);
				dropItems[(dropItems.Count + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "drop_item_category", 4 },
					{ "drop_item_id", id },
					{ "drop_item_count", item["count"] },
				};
			}
			var party = player.Parties[battle.PartyId];
			var members = new Dictionary<string, object>();
			foreach (var id in new[] { party.Leader, party.Member1, party.Member2, party.Member3, party.Member4 }.Where(player.Cards.ContainsKey))
			{
				members[id.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object> { { "level", player.Cards[id].Level }, { "total_exp", player.Cards[id].Exp } };
			}

			player.ClearedQuests.Add(battle.QuestId);
			player.PvpUnlocked |= battle.QuestId == PvpUnlockQuest;
			player.QuestBattle = null;
			player.TmpBattleType = 0;
			return new Dictionary<string, object>
			{
				{ "result_player_info", playerInfo },
				{ "result_party_info", new Dictionary<string, object> { { "party_exp", 0 }, { "party_info", members } } },
				{ "result_drop_card_list", dropCards },
				{ "result_drop_item_list", dropItems },
				{ "result_point_info", new Dictionary<string, object> { { "grade_point", gradePoint }, { "defense_point", 0 }, { "event_point", 0 } } },
				{ "result_value", 0 },
				{ "reward_value_info", new Dictionary<string, object>() },
				{ "result_support_info", new Dictionary<string, object> { { "support_point", 0 }, { "total_card_exp", player.CardExp } } },
			};
		}

		/// <summary>For tests: the quest of the player's battle under way (0 for none), the player's grade points and stones.</summary>
		public int[] QuestBattleOf(string playerId)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				return new[] { player.QuestBattle == null ? 0 : player.QuestBattle.QuestId, player.GradePoint, player.Stones };
			}
		}

		/// <summary>The battle under way again, as BeginBattle answered it (90428 when there is none).</summary>
		[Api("/quest/get_tmp_battle.php")]
		Dictionary<string, object> GetTmpBattle(ApiRequest request)
		{
			var player = request.Player;
			if (player.QuestBattle == null)
			{
				throw new ApiError(90428, "no battle under way");
			}
			return BattleInfo(player, player.QuestBattle, Now(), Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME"));
		}

		/// <summary>Gives up the battle under way: it is a loss, and the stage's lose_grade_point (0 or less) is taken from the grade points.</summary>
		[Api("/quest/retire_battle.php")]
		Dictionary<string, object> RetireBattle(ApiRequest request)
		{
			var player = request.Player;
			if (player.QuestBattle == null)
			{
				throw new ApiError(90428, "no battle under way");
			}
			player.GradePoint = Math.Max(0, player.GradePoint + ToInt(Stage(player.QuestBattle.QuestId)["lose_grade_point"]));
			player.QuestBattle = null;
			player.TmpBattleType = 0;
			return new Dictionary<string, object>();
		}
	}
}
