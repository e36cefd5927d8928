// Stand-in game server: the gasha (card draws): the screens on show, box refills and draws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// One draw button of a gasha screen: GashaId is what ExecGasha takes, Type a Gasha.GashaType
		/// (1 single, 2 box single, 3 eleven, 4 box eleven), CostType a Gasha.CostType (1 stones, 2
		/// medals, 3 items of PayItemId).
		/// </summary>
		public class GashaButton
		{
			public int GashaId;
			public int Type = 1;
			public string Title;
			public string ButtonImage;
			public int CostType = 1;
			public string CostName;
			public int PayItemId;
			public int Cost;
		}

		/// <summary>
		/// A gasha screen: its images (names under the storage's Gasha/ bundles), the time it is on
		/// show and the master card ids it gives (an id twice is twice as likely). A box gasha gives
		/// each id of Prizes once until the box is empty; with BoxReset an empty box is refilled.
		/// </summary>
		public class GashaScreen
		{
			public int ScreenId;
			public string TitleImage;
			public string BackgroundBaseImage;
			public string[] BackgroundImages = new string[0];
			public DateTime Open;
			public DateTime Close;
			public int Order;
			public bool Box;
			public bool BoxReset;
			public int[] Prizes;
			public List<GashaButton> Buttons = new List<GashaButton>();
		}

		/// <summary>The gasha screens: a stone gasha of every card, and a medal box gasha that is refilled when empty.</summary>
		public readonly List<GashaScreen> GashaScreens = new List<GashaScreen>
		{
			new GashaScreen
			{
				ScreenId = 1, TitleImage = "gasha_title_1", BackgroundBaseImage = "gasha_bg_1", BackgroundImages = new[] { "gasha_bg_1_1", "gasha_bg_1_2" },
				Open = new DateTime(2015, 1, 1), Close = new DateTime(2099, 12, 31), Order = 1,
				Prizes = new[] { 101001102, 101002201, 101002201, 101003101, 101003101, 101003101, 101004101, 101004101, 101004101, 101005101, 101005101, 101005101 },
				Buttons =
				{
					new GashaButton { GashaId = 101, Type = 1, Title = "鬼呪石招集", ButtonImage = "gasha_button_single", CostType = 1, CostName = "鬼呪石", Cost = 5 },
					new GashaButton { GashaId = 102, Type = 3, Title = "鬼呪石招集", ButtonImage = "gasha_button_11", CostType = 1, CostName = "鬼呪石", Cost = 50 },
				},
			},
			new GashaScreen
			{
				ScreenId = 2, TitleImage = "gasha_title_2", BackgroundBaseImage = "gasha_bg_2", BackgroundImages = new[] { "gasha_bg_2_1" },
				Open = new DateTime(2015, 1, 1), Close = new DateTime(2099, 12, 31), Order = 2, Box = true, BoxReset = true,
				Prizes = new[] { 101001102, 101002201, 101003101, 101004101, 101005101 },
				Buttons =
				{
					new GashaButton { GashaId = 201, Type = 2, Title = "メダル招集", ButtonImage = "gasha_button_box", CostType = 2, CostName = "メダル", Cost = 100 },
				},
			},
		};

		readonly Random gashaRandom = new Random();

		/// <summary>What is left in the player's box of a box gasha (full until the first draw).</summary>
		static List<int> GashaBox(PlayerState player, GashaScreen screen)
		{
			if (player.GashaBoxes == null)
			{
				player.GashaBoxes = new Dictionary<int, List<int>>();
			}
			List<int> box;
			if (!player.GashaBoxes.TryGetValue(screen.ScreenId, out box))
			{
				player.GashaBoxes[screen.ScreenId] = box = screen.Prizes.ToList();
			}
			return box;
		}

		/// <summary>How much of a button's cost the player holds.</summary>
		static int Holding(PlayerState player, GashaButton button)
		{
			int count;
			return button.CostType == 1 ? player.Stones : button.CostType == 2 ? player.Medal : player.Items.TryGetValue(button.PayItemId, out count) ? count : 0;
		}

		/// <summary>The screens on show now with their buttons, box stock and what the player holds of each cost.</summary>
		[Api("/gasha/get_gasha_list.php")]
		Dictionary<string, object> GetGashaList(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var list = new Dictionary<string, object>();
			foreach (var screen in GashaScreens.Where(x => x.Open <= now && now < x.Close))
			{
				var images = new Dictionary<string, object>();
				for (var i = 0; i < screen.BackgroundImages.Length; i++)
				{
					images[(i + 1).ToString(CultureInfo.InvariantCulture)] = screen.BackgroundImages[i];
				}
				list[screen.ScreenId.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object>
				{
					{ "view_open_date", Date(screen.Open) },
					{ "view_close_date", Date(screen.Close) },
					{ "title_img", screen.TitleImage },
					{ "background_base_image", screen.BackgroundBaseImage },
					{ "background_images", images },
					{ "box_rest_count", screen.Box ? GashaBox(player, screen).Count : 0 },
					{ "box_reset_flg", screen.BoxReset ? 1 : 0 },
					{ "order", screen.Order },
					{ "execButton", screen.Buttons.ToDictionary(button => button.GashaId.ToString(CultureInfo.InvariantCulture), button => (object)new Dictionary<string, object>
						{
							{ "gasha_type", button.Type },
							{ "title", button.Title },
							{ "button_img", button.ButtonImage },
							{ "cost_type", button.CostType },
							{ "cost_name", button.CostName },
							{ "pay_item_id", button.PayItemId },
							{ "cost", button.Cost },
							{ "user_cost_num", Holding(player, button) },
						}) },
				};
			}
			return new Dictionary<string, object> { { "gasha_list", list } };
		}

		/// <summary>Refills the empty box of the screen whose first button is gasha_id, if its reset is on; reset_key is that id, or empty when nothing was refilled.</summary>
		[Api("/gasha/reset_box_gasha.php")]
		Dictionary<string, object> ResetBoxGasha(ApiRequest request)
		{
			var gashaId = request.Int("gasha_id");
			var screen = GashaScreens.FirstOrDefault(x => x.Box && x.Buttons.Count > 0 && x.Buttons[0].GashaId == gashaId);
			var key = string.Empty;
			if (screen != null && screen.BoxReset && GashaBox(request.Player, screen).Count == 0)
			{
				request.Player.GashaBoxes[screen.ScreenId] = screen.Prizes.ToList();
				key = gashaId.ToString(CultureInfo.InvariantCulture);
			}
			return new Dictionary<string, object> { { "reset_key", key } };
		}

		/// <summary>
		/// A draw: one card, eleven for an eleven button (a box gives no more than it holds), paid
		/// with the button's cost. Outside the screen's time 91302; too little to pay 91301; an empty
		/// box 91303. A card the player did not own is new (new_flg 1, else 2); a card beyond the card
		/// box's capacity goes to the present box.
		/// </summary>
		[Api("/gasha/exec_gasha.php")]
		Dictionary<string, object> ExecGasha(ApiRequest request)
		{
			var player = request.Player;
			var gashaId = request.Int("gasha_id");
			var now = Now();
			var screen = GashaScreens.FirstOrDefault(x => x.Buttons.Any(b => b.GashaId == gashaId));
			if (screen == null || now < screen.Open || now >= screen.Close)
			{
				throw new ApiError(91302, "the gasha is closed");
			}
			var button = screen.Buttons.First(b => b.GashaId == gashaId);
			if (Holding(player, button) < button.Cost)
			{
				throw new ApiError(91301, "not enough to pay");
			}
			var count = button.Type == 3 || button.Type == 4 ? 11 : 1;
			var drawn = new List<int>();
			if (screen.Box)
			{
				var box = GashaBox(player, screen);
				if (box.Count == 0)
				{
					throw new ApiError(91303, "the box is empty");
				}
				for (var i = 0; i < count && box.Count > 0; i++)
				{
					var index = gashaRandom.Next(box.Count);
					drawn.Add(box[index]);
					box.RemoveAt(index);
				}
			}
			else
			{
				for (var i = 0; i < count; i++)
				{
					drawn.Add(screen.Prizes[gashaRandom.Next(screen.Prizes.Length)]);
				}
			}

			if (button.CostType == 1)
			{
				player.Stones -= button.Cost;
			}
			else if (button.CostType == 2)
			{
				player.Medal -= button.Cost;
			}
			else
			{
				player.Items[button.PayItemId] -= button.Cost;
			}

			var owned = new HashSet<int>(player.Cards.Values.Select(card => card.MasterCardId));
			var list = new List<object>();
			var serial = 0;
			foreach (var cardId in drawn)
			{
				var maxLevel = ToInt(MasterRow("MstCardStatus", "mcs_id", cardId)["mcs_maxlevel"]);
				if (player.Cards.Count < player.CardCapacity)
				{
					player.AddCard(cardId, maxLevel);
				}
				else
				{
					player.AddPresent(3, cardId, 1, "招集", "キャラクターBOXの所持上限を超えたキャラクターです。", now + PresentLimit);
				}
				list.Add(new Dictionary<string, object>
				{
					{ "serial_no", ++serial },
					{ "card_id", cardId },
					{ "card_level", 1 },
					{ "card_special_skill_level", 1 },
					{ "exp", 0 },
					{ "max_level", maxLevel },
					{ "new_flg", owned.Add(cardId) ? 1 : 2 },
				});
			}
			var rarity = drawn.Max(cardId => ToInt(MasterRow("MstCardInfo", "mci_id", cardId)["mci_rarity"]));
			return new Dictionary<string, object>
			{
				{ "get_list", list },
				{ "direction_list", new Dictionary<string, object>
					{
						{ "scene1_weapon_color", rarity },
						{ "scene2_words_id", rarity },
						{ "scene3_guren_flg", rarity >= 3 ? 1 : 0 },
					} },
			};
		}

		/// <summary>For tests: sets the player's stones and medals.</summary>
		public void SetWallet(string playerId, int stones, int medal)
		{
			lock (Lock)
			{
				Players[playerId].Stones = stones;
				Players[playerId].Medal = medal;
				SaveState();
			}
		}

		/// <summary>For tests: sets how many cards the player's card box holds.</summary>
		public void SetCardCapacity(string playerId, int capacity)
		{
			lock (Lock)
			{
				Players[playerId].CardCapacity = capacity;
				SaveState();
			}
		}

		/// <summary>For tests: the player's stones, medals, card count and present count.</summary>
		public int[] Wallet(string playerId)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				return new[] { player.Stones, player.Medal, player.Cards.Count, player.Presents.Count };
			}
		}
	}
}
