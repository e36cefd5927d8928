// Stand-in game server: the shop's API (items for stones, stones for money, stones spent on AP,
// card box and friend capacity and the other uses of ExchangeStone) and the birthday that the
// purchase of stones asks for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>A product of the item shop: Count of the item ItemId (MstItem) for Price stones; Image is under "Item/" of the asset bundles.</summary>
		[Serializable]
		public class ShopProduct
		{
			public int Id;
			public int ItemId;
			public int Count = 1;
			public int Price;
			public string Name;
			public string Text;
			public string Image;
		}

		/// <summary>The item shop, in display order. The quest's and PvP's doping and defense buttons buy 502001 and 502003.</summary>
		public readonly List<ShopProduct> ShopProducts = new List<ShopProduct>
		{
			new ShopProduct { Id = 502001, ItemId = 501001, Price = 1, Name = "《鬼呪》促進薬", Text = "クエストで使うと鬼呪の力が高まる", Image = "item_icon_501001" },
			new ShopProduct { Id = 502003, ItemId = 501002, Price = 1, Name = "鬼の加護", Text = "防衛戦で使うと守りが固くなる", Image = "item_icon_501002" },
		};

		/// <summary>Stones sold for money (yen) through the store: Limit purchases a player (0 for no limit) until End.</summary>
		[Serializable]
		public class ChargesStone
		{
			public string ProductId;
			public string Name;
			public int Price;
			public int Stones;
			public int Limit;
			public DateTime End = new DateTime(2099, 12, 31);
		}

		public readonly List<ChargesStone> ChargesStones = new List<ChargesStone>
		{
			new ChargesStone { ProductId = "standin.stone.first", Name = "初回限定 鬼呪石10個", Price = 360, Stones = 10, Limit = 1 },
			new ChargesStone { ProductId = "standin.stone.1", Name = "鬼呪石1個", Price = 120, Stones = 1 },
			new ChargesStone { ProductId = "standin.stone.6", Name = "鬼呪石6個", Price = 600, Stones = 6 },
			new ChargesStone { ProductId = "standin.stone.50", Name = "鬼呪石50個", Price = 4800, Stones = 50 },
		};

		/// <summary>A player younger than AdultAge is a minor, who may spend at most MinorMonthlyLimit yen a month on stones.</summary>
		public int AdultAge = 20;
		public int MinorMonthlyLimit = 5000;

		/// <summary>What one use of ExchangeStone adds to the card box and to the friend limit.</summary>
		public int CardBoxExpansion = 5;
		public int FriendExpansion = 5;

		/// <summary>For tests: sets the player's stones, and AP (at most MaxAP) as it is now.</summary>
		public void SetStonesAndAp(string playerId, int stones, int ap)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				player.Stones = stones;
				player.ApOver = 0;
				player.RecoveryTime = Now().AddSeconds((player.MaxAP - ap) * Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME"));
				SaveState();
			}
		}

		/// <summary>For tests: the player's stones, AP now, card box and friend capacity, and count of the item.</summary>
		public int[] ShopSummary(string playerId, int itemId)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				int count;
				player.Items.TryGetValue(itemId, out count);
				return new[] { player.Stones, player.ApAt(Now(), Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME")), player.CardCapacity, player.FriendCapacity, count };
			}
		}

		static void SpendStones(PlayerState player, int count)
		{
			if (count < 1)
			{
				throw new ApiError(90002, "nothing to spend");
			}
			if (player.Stones < count)
			{
				throw new ApiError(90303, "too few stones");
			}
			player.Stones -= count;
		}

		/// <summary>The item shop by display order, each product's image under "Item/".</summary>
		[Api("/shop/get_shop_list.php")]
		Dictionary<string, object> GetShopList(ApiRequest request)
		{
			var list = new Dictionary<string, object>();
			for (var i = 0; i < ShopProducts.Count; i++)
			{
				var product = ShopProducts[i];
				list[(i + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "product_id", product.Id },
					// 1: paid with stones.
					{ "payment_type", 1 },
					{ "item_id", product.ItemId },
					{ "price", product.Price },
					{ "product_name", product.Name },
					{ "product_text", product.Text },
					{ "product_image", product.Image },
					{ "item_num", product.Count },
				};
			}
			return new Dictionary<string, object> { { "disp_list", list } };
		}

		/// <summary>Buys a product of the item shop with stones (90303 with too few); the totals and the item's new count.</summary>
		[Api("/shop/buy_product.php")]
		Dictionary<string, object> BuyProduct(ApiRequest request)
		{
			var player = request.Player;
			var id = request.Int("product_id");
			var product = ShopProducts.FirstOrDefault(x => x.Id == id);
			if (product == null)
			{
				throw new ApiError(90002, "unknown product");
			}
			SpendStones(player, product.Price);
			int count;
			player.Items.TryGetValue(product.ItemId, out count);
			player.Items[product.ItemId] = count + product.Count;
			return new Dictionary<string, object>
			{
				{ "total_gold", player.Gold },
				{ "total_stone", player.Stones },
				{ "result_item_list", new Dictionary<string, object> { { product.ItemId.ToString(CultureInfo.InvariantCulture), player.Items[product.ItemId] } } },
			};
		}

		/// <summary>
		/// Spends use_count stones on use_count times the action_type: 1 AP (91006 while AP is
		/// full; each use adds MaxAP, above MaxAP too), 2 a battle's continue, 3 the card box
		/// (CardBoxExpansion each), 4 the friend limit (FriendExpansion each), 5 the vampires'
		/// call (a defense now, while none is under way and a defense area is open: Quest.cs), 6
		/// PvP AP back to full, 7 the PvP item's use count back to 0. Too few stones is 90303.
		/// </summary>
		[Api("/exchange/exchange_stone.php")]
		Dictionary<string, object> ExchangeStone(ApiRequest request)
		{
			var player = request.Player;
			var count = request.Int("use_count");
			var now = Now();
			switch (request.Int("action_type"))
			{
			case 1:
				var ap = player.ApAt(now, Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME"));
				if (ap >= player.MaxAP)
				{
					throw new ApiError(91006, "AP is full");
				}
				SpendStones(player, count);
				player.RecoveryTime = now;
				player.ApOver = ap + player.MaxAP * count - player.MaxAP;
				break;
			case 2:
				SpendStones(player, count);
				break;
			case 3:
				SpendStones(player, count);
				player.CardCapacity += CardBoxExpansion * count;
				break;
			case 4:
				SpendStones(player, count);
				player.FriendCapacity += FriendExpansion * count;
				break;
			case 5:
				DateTime start, end;
				if (DefenseUnderWay(player, now, out start, out end) || !DefenseAreas(player, now).Any())
				{
					throw new ApiError(90002, "no vampires to call");
				}
				SpendStones(player, count);
				player.VampireCallTime = now;
				break;
			case 6:
				SpendStones(player, count);
				player.PvpRecoveryTime = now;
				break;
			case 7:
				SpendStones(player, count);
				player.PvpItemUseCount = 0;
				break;
			default:
				throw new ApiError(90002, "unknown action_type");
			}
			return new Dictionary<string, object> { { "total_stones", player.Stones } };
		}

		static bool IsMinor(PlayerState player, DateTime now, int adultAge)
		{
			return player.Birthday.AddYears(adultAge) > now;
		}

		/// <summary>
		/// The stones on sale by display order, once the birthday is registered (91701 before).
		/// A limited product shows the purchases left and is gone when none are; a product is not
		/// buyable (buyable_flag 1) when a minor would pass MinorMonthlyLimit with it this month.
		/// </summary>
		[Api("/shop/get_charges_stone_list.php")]
		Dictionary<string, object> GetChargesStoneList(ApiRequest request)
		{
			var player = request.Player;
			if (player.BirthdayRegistFlag == 0)
			{
				throw new ApiError(91701, "no birthday registered");
			}
			var now = Now();
			var minor = IsMinor(player, now, AdultAge);
			var spent = player.Charges.Where(x => x.Date.Year == now.Year && x.Date.Month == now.Month).Sum(x => x.Price);
			var list = new Dictionary<string, object>();
			foreach (var stone in ChargesStones.Where(x => now <= x.End))
			{
				var left = stone.Limit - player.Charges.Count(x => x.ProductId == stone.ProductId);
				if (stone.Limit > 0 && left <= 0)
				{
					continue;
				}
				list[(list.Count + 1).ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "product_id", stone.ProductId },
					{ "name", stone.Name },
					{ "price", stone.Price },
					{ "num", stone.Stones },
					{ "count", stone.Limit > 0 ? left : 0 },
					{ "end_date", Date(stone.End) },
					{ "buyable_flag", minor && spent + stone.Price > MinorMonthlyLimit ? 1 : 0 },
				};
			}
			return new Dictionary<string, object> { { "disp_list", list }, { "minor_flag", minor ? 1 : 0 } };
		}

		/// <summary>
		/// Gives the stones of a store purchase (up to PLAYER_LIMIT_STONE): its receipt and
		/// signature must be there, and a transaction gives its stones once; a transaction given
		/// already answers the stones without adding (a purchase resumed after its stones were given).
		/// </summary>
		[Api("/shop/buy_charges_stone.php")]
		Dictionary<string, object> BuyChargesStone(ApiRequest request)
		{
			var player = request.Player;
			var productId = request.String("product_id");
			var transactionId = request.String("transaction_id");
			var stone = ChargesStones.FirstOrDefault(x => x.ProductId == productId);
			if (stone == null || string.IsNullOrEmpty(transactionId) || string.IsNullOrEmpty(request.String("receipt")) || string.IsNullOrEmpty(request.String("signature")))
			{
				throw new ApiError(90002, "not a purchase of the store");
			}
			if (!player.Charges.Any(x => x.TransactionId == transactionId))
			{
				player.Charges.Add(new ChargeState { ProductId = productId, TransactionId = transactionId, Price = stone.Price, Date = Now() });
				player.Stones = Math.Min(player.Stones + stone.Stones, Setting("PLAYER_LIMIT_STONE"));
			}
			return new Dictionary<string, object> { { "stones", player.Stones } };
		}

		/// <summary>Registers the birthday, yyyymmdd: 90307 when it is no date, 90308 when it is after today.</summary>
		[Api("/player/birthday_registration.php")]
		Dictionary<string, object> BirthdayRegistration(ApiRequest request)
		{
			DateTime birthday;
			if (!DateTime.TryParseExact(request.String("birthday"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
			{
				throw new ApiError(90307, "not a date");
			}
			if (birthday > Now().Date)
			{
				throw new ApiError(90308, "a date to come");
			}
			request.Player.Birthday = birthday;
			request.Player.BirthdayRegistFlag = 1;
			return new Dictionary<string, object>();
		}
	}
}
