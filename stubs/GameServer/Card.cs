// Stand-in game server: the /card API of the character screens (lock, growth, sale, limit break, collection).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// For tests: gives the player a new card of the master card id (MstCardInfo) at the level,
		/// with the exp of that level (MstCardExpPattern), locked or not, and answers its player card id.
		/// </summary>
		public int GiveCharacterCard(string playerId, int masterCardId, int level = 1, bool locked = false)
		{
			lock (Lock)
			{
				var status = MasterRow("MstCardStatus", "mcs_id", masterCardId);
				var card = Players[playerId].AddCard(masterCardId, ToInt(status["mcs_maxlevel"]));
				var pattern = ToInt(MasterRow("MstCardInfo", "mci_id", masterCardId)["mci_exppattern_id"]);
				card.Level = level;
				card.Protected = locked;
				card.Exp = Master("MstCardExpPattern").Where(row => ToInt(row["mcep_id"]) == pattern && ToInt(row["mcep_level"]) == level).Select(row => ToInt(row["mcep_exp"])).FirstOrDefault();
				SaveState();
				return card.Id;
			}
		}

		/// <summary>For tests: adds card exp (what growth spends) and count of the item (MstItem) to the player's.</summary>
		public void GiveCharacterExpAndItem(string playerId, int cardExp, int itemId, int count)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				player.CardExp += cardExp;
				int held;
				player.Items.TryGetValue(itemId, out held);
				player.Items[itemId] = held + count;
				SaveState();
			}
		}

		/// <summary>For tests: the player's card ids with their master id, level, max level, exp, skill level and lock, and the player's gold and card exp.</summary>
		public string CharacterCardSummary(string playerId)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				return string.Join(" ", player.Cards.Values.Select(card => string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}/{3}:{4}:{5}{6}",
					card.Id, card.MasterCardId, card.Level, card.MaxLevel, card.Exp, card.SkillLevel, card.Protected ? ":locked" : "")).ToArray())
					+ string.Format(CultureInfo.InvariantCulture, " gold {0} card_exp {1}", player.Gold, player.CardExp);
			}
		}

		/// <summary>The player's card of the form field; 91001 for a card the player does not hold.</summary>
		static CardState OwnCard(PlayerState player, int cardId)
		{
			CardState card;
			if (!player.Cards.TryGetValue(cardId, out card))
			{
				throw new ApiError(91001, "no card " + cardId);
			}
			return card;
		}

		/// <summary>The card ids of a list field ("name[]=1&amp;name[]=2"); one value alone is a list of one.</summary>
		static List<int> IntList(ApiRequest request, string name)
		{
			var value = request.Get(name);
			var list = value as List<object> ?? (value == null ? new List<object>() : new List<object> { value });
			return list.Select(ToInt).ToList();
		}

		/// <summary>Whether the card is a member of a quest party or of the PvP party.</summary>
		static bool InParty(PlayerState player, int cardId)
		{
			return player.Parties.Values.Any(party => new[] { party.Leader, party.Member1, party.Member2, party.Member3, party.Member4 }.Contains(cardId))
				|| (player.PvpParty != null && player.PvpParty.Cards.Contains(cardId));
		}

		/// <summary>Keeps in the player's collection the card's master id and the highest skill level it has reached.</summary>
		static void Collect(PlayerState player, CardState card)
		{
			int level;
			player.Collection.TryGetValue(card.MasterCardId, out level);
			player.Collection[card.MasterCardId] = Math.Max(level, card.SkillLevel);
		}

		/// <summary>A card leaves the player: it stays in the collection.</summary>
		static void RemoveCard(PlayerState player, CardState card)
		{
			Collect(player, card);
			player.Cards.Remove(card.Id);
		}

		Dictionary<string, object> CardData(CardState card)
		{
			return new Dictionary<string, object>
			{
				{ "card_id", card.Id },
				{ "mt_card_id", card.MasterCardId },
				{ "exp", card.Exp },
				{ "level", card.Level },
				{ "max_level", card.MaxLevel },
				{ "special_skill_level", card.SkillLevel },
				{ "protect_flag", card.Protected ? 1 : 0 },
			};
		}

		/// <summary>A card's special training (特訓): the item it takes, the kind and amount of the boost, and when it is held.</summary>
		[Serializable]
		public class SpecialCard
		{
			public int MasterCardId;
			public int ItemId;
			public int ForceType;
			public int ForceParam;
			public DateTime Start;
			public DateTime End;
		}

		/// <summary>The special trainings the server holds (none unless a test adds one).</summary>
		public readonly List<SpecialCard> SpecialCards = new List<SpecialCard>();

		/// <summary>The special trainings, by their place in the list.</summary>
		[Api("/card/get_special_card_list.php")]
		Dictionary<string, object> GetSpecialCardList(ApiRequest request)
		{
			var list = new Dictionary<string, object>();
			for (var i = 0; i < SpecialCards.Count; i++)
			{
				var card = SpecialCards[i];
				list[(i + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "mt_card_id", card.MasterCardId },
					{ "item_id", card.ItemId },
					{ "force_type", card.ForceType },
					{ "force_param", card.ForceParam },
					{ "startdate", Date(card.Start) },
					{ "enddate", Date(card.End) },
				};
			}
			return new Dictionary<string, object> { { "card_list", list } };
		}

		/// <summary>Locks (protect_flag 1) or unlocks (0) a card of the player.</summary>
		[Api("/card/set_card_protect_flag.php")]
		Dictionary<string, object> SetCardProtectFlag(ApiRequest request)
		{
			OwnCard(request.Player, request.Int("card_id")).Protected = request.Int("protect_flag") != 0;
			return new Dictionary<string, object>();
		}

		/// <summary>
		/// Spends use_card_exp of the player's card exp on a card: its exp grows by it, and its
		/// level is the highest of its exp pattern (MstCardExpPattern, cumulative exp) that the exp
		/// reaches, at most its max level. 91002 when the player's card exp is short or the level
		/// reached is not the card_level the client shows.
		/// </summary>
		[Api("/card/card_growth.php")]
		Dictionary<string, object> CardGrowth(ApiRequest request)
		{
			var player = request.Player;
			var card = OwnCard(player, request.Int("card_id"));
			var use = request.Int("use_card_exp");
			if (use < 0 || use > player.CardExp)
			{
				throw new ApiError(91002, "card exp short");
			}
			var pattern = MasterRow("MstCardInfo", "mci_id", card.MasterCardId)["mci_exppattern_id"];
			var exp = card.Exp + use;
			var level = Master("MstCardExpPattern").Where(row => ToInt(row["mcep_id"]) == ToInt(pattern) && ToInt(row["mcep_exp"]) <= exp)
				.Select(row => ToInt(row["mcep_level"])).DefaultIfEmpty(card.Level).Max();
			level = Math.Min(Math.Max(level, card.Level), card.MaxLevel);
			if (level != request.Int("card_level"))
			{
				throw new ApiError(91002, "level " + level + " is not the level asked");
			}
			card.Exp = exp;
			card.Level = level;
			player.CardExp -= use;
			return new Dictionary<string, object>
			{
				{ "result_card_data", new Dictionary<string, object> { { card.Id.ToString(CultureInfo.InvariantCulture), CardData(card) } } },
				{ "total_card_exp", player.CardExp },
			};
		}

		/// <summary>
		/// Sells cards for gold: each one MstCardSellPrice's base price of its card type and
		/// rarity plus the level bonus per level above 1. 91003 for a locked card or a party
		/// member, 91004 when sell_price is not what the cards fetch.
		/// </summary>
		[Api("/card/card_sell.php")]
		Dictionary<string, object> CardSell(ApiRequest request)
		{
			var player = request.Player;
			var cards = IntList(request, "sell_card_list").Distinct().Select(id => OwnCard(player, id)).ToList();
			if (cards.Count == 0 || cards.Any(card => card.Protected || InParty(player, card.Id)))
			{
				throw new ApiError(91003, "a card can't be sold");
			}
			var price = 0;
			foreach (var card in cards)
			{
				var info = MasterRow("MstCardInfo", "mci_id", card.MasterCardId);
				var row = Master("MstCardSellPrice").First(x => ToInt(x["mcsp_type_id"]) == ToInt(info["mci_card_type_id"]) && ToInt(x["mcsp_rarity"]) == ToInt(info["mci_rarity"]));
				price += ToInt(row["mcsp_base_price"]) + ToInt(row["mcsp_level_bonus"]) * (card.Level - 1);
			}
			if (price != request.Int("sell_price"))
			{
				throw new ApiError(91004, "the price is " + price);
			}
			foreach (var card in cards)
			{
				RemoveCard(player, card);
			}
			player.Gold += price;
			return new Dictionary<string, object>
			{
				{ "result_sell_card_list", cards.Select(card => (object)card.Id).ToList() },
				{ "total_gold", player.Gold },
			};
		}

		/// <summary>The limit break's draws of success.</summary>
		readonly Random limitBreakRandom = new Random();

		/// <summary>
		/// Limit break of target_card_id with the material cards, as the client's LimitBreakSolver
		/// reckons each: MstCardLimitBreakRate by the rarities and the material's card type gives the
		/// success rate (percent) and the max level gained, of the same or another attribute;
		/// MstCardLimitBreakCost by the target's rarity and max level the gold. A success raises
		/// the max level, at most to the card's limit level (MstCardStatus); a material of the same
		/// card or a support card (card type 4) raises the skill level by one, at most to the
		/// card's last skill. The materials are used up. 91003 for a material that is locked, in a
		/// party or the target itself, 91004 when use_gold is not the cost, 91005 when gold is short.
		/// </summary>
		[Api("/card/card_limit_break.php")]
		Dictionary<string, object> CardLimitBreak(ApiRequest request)
		{
			var player = request.Player;
			var target = OwnCard(player, request.Int("target_card_id"));
			var materials = IntList(request, "material_card_list").Distinct().Select(id => OwnCard(player, id)).ToList();
			if (materials.Count == 0 || materials.Any(card => card == target || card.Protected || InParty(player, card.Id)))
			{
				throw new ApiError(91003, "a card can't be used");
			}
			var info = MasterRow("MstCardInfo", "mci_id", target.MasterCardId);
			var status = MasterRow("MstCardStatus", "mcs_id", target.MasterCardId);
			var skills = Enumerable.Range(1, 4).Count(i => ToInt(info["mci_specialskill" + i + "_id"]) != 0);
			var cost = 0;
			var maxLevel = target.MaxLevel;
			var skillLevel = target.SkillLevel;
			foreach (var material in materials)
			{
				var feed = MasterRow("MstCardInfo", "mci_id", material.MasterCardId);
				var rate = Master("MstCardLimitBreakRate").First(row => ToInt(row["mclbr_card_rarity"]) == ToInt(info["mci_rarity"])
					&& ToInt(row["mclbr_material_card_rarity"]) == ToInt(feed["mci_rarity"]) && ToInt(row["mclbr_card_type_id"]) == ToInt(feed["mci_card_type_id"]));
				cost += ToInt(Master("MstCardLimitBreakCost").First(row => ToInt(row["mclbc_card_rarity"]) == ToInt(info["mci_rarity"])
					&& ToInt(row["mclbc_level"]) == target.MaxLevel)["mclbc_cost"]);
				var same = ToInt(info["mci_attribute_id"]) == ToInt(feed["mci_attribute_id"]);
				if (limitBreakRandom.Next(100) < ToInt(rate[same ? "mclbr_same_attribute_rate" : "mclbr_diff_attribute_rate"]))
				{
					maxLevel += ToInt(rate[same ? "mclbr_same_level_rate" : "mclbr_diff_level_rate"]);
				}
				if (material.MasterCardId == target.MasterCardId || ToInt(feed["mci_card_type_id"]) == 4)
				{
					skillLevel++;
				}
			}
			if (cost != request.Int("use_gold"))
			{
				throw new ApiError(91004, "the cost is " + cost);
			}
			if (cost > player.Gold)
			{
				throw new ApiError(91005, "gold short");
			}
			maxLevel = Math.Min(maxLevel, ToInt(status["mcs_limitlevel"]));
			skillLevel = Math.Min(skillLevel, Math.Max(skills, target.SkillLevel));
			var diffMaxLevel = maxLevel - target.MaxLevel;
			var diffSkillLevel = skillLevel - target.SkillLevel;
			target.MaxLevel = maxLevel;
			target.SkillLevel = skillLevel;
			Collect(player, target);
			foreach (var material in materials)
			{
				RemoveCard(player, material);
			}
			player.Gold -= cost;
			return new Dictionary<string, object>
			{
				{ "result_card_data", CardData(target) },
				{ "result_material_card_list", materials.Select(card => (object)card.Id).ToList() },
				{ "total_gold", player.Gold },
				{ "diff_max_level", diffMaxLevel },
				{ "diff_special_skill_level", diffSkillLevel },
			};
		}

		/// <summary>
		/// The entries of MstCardCollection whose card the player holds or has held, by mcc_id,
		/// with the highest skill level reached with that card.
		/// </summary>
		[Api("/card/get_card_collection_list.php")]
		Dictionary<string, object> GetCardCollectionList(ApiRequest request)
		{
			var player = request.Player;
			foreach (var card in player.Cards.Values)
			{
				Collect(player, card);
			}
			var list = new Dictionary<string, object>();
			foreach (var row in Master("MstCardCollection").Where(x => player.Collection.ContainsKey(ToInt(x["mcc_cid"]))))
			{
				list[Convert.ToString(row["mcc_id"], CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "card_id", ToInt(row["mcc_cid"]) },
					{ "opened_ss_level", player.Collection[ToInt(row["mcc_cid"])] },
				};
			}
			return new Dictionary<string, object> { { "collection_list", list } };
		}
	}
}
