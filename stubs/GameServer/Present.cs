// Stand-in game server: the /present_box API of the present box (the presents waiting, the
// receive history, receiving and deleting).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>PresentManager's modes (PresentBoxScene's MODE_* in the client).</summary>
		const int PresentReceive = 1, PresentDelete = 2, PresentReceiveAll = 3;

		static bool IsPending(PresentState present, DateTime now)
		{
			return present.ReceiveDate == null && present.ReceiveLimit > now;
		}

		/// <summary>The master name of a card or item present; the others are named by the client.</summary>
		string PresentName(PresentState present)
		{
			switch (present.Category)
			{
			case 3:
				return (string)MasterRow("MstCardInfo", "mci_id", present.ItemId)["mci_name"];
			case 4:
				return (string)MasterRow("MstItem", "mi_id", present.ItemId)["mi_name"];
			}
			return string.Empty;
		}

		/// <summary>The box: the presents waiting (not received, within their limit) and those received, by present id.</summary>
		Dictionary<string, object> PresentBox(PlayerState player, DateTime now)
		{
			var pending = new Dictionary<string, object>();
			var received = new Dictionary<string, object>();
			foreach (var present in player.Presents)
			{
				if (present.ReceiveDate == null && !IsPending(present, now))
				{
					continue;
				}
				var entry = new Dictionary<string, object>
				{
					{ "title", present.Title },
					{ "text", present.Text },
					{ "name", PresentName(present) },
					{ "count", present.Count },
					{ "receive_limit", Date(present.ReceiveLimit) },
					{ "id", present.ItemId },
					{ "category", present.Category },
					{ "level", present.Level },
				};
				if (present.ReceiveDate == null)
				{
					pending[present.Id.ToString(CultureInfo.InvariantCulture)] = entry;
				}
				else
				{
					entry["receive_date"] = Date(present.ReceiveDate.Value);
					received[present.Id.ToString(CultureInfo.InvariantCulture)] = entry;
				}
			}
			return new Dictionary<string, object>
			{
				{ "present_count", pending.Count },
				{ "present_list", pending },
				{ "received_present_list", received },
			};
		}

		[Api("/present_box/get_user_present_box.php")]
		Dictionary<string, object> GetUserPresentBox(ApiRequest request)
		{
			return PresentBox(request.Player, Now());
		}

		/// <summary>Amounts by kind, as received_list and unreceived_list send them.</summary>
		static Dictionary<string, object> PresentAmounts()
		{
			return new Dictionary<string, object>
			{
				{ "stone", 0 }, { "medal", 0 }, { "card", 0 }, { "item", new Dictionary<string, object>() }, { "gold", 0 }, { "card_exp", 0 },
			};
		}

		static void AddAmount(Dictionary<string, object> amounts, PresentState present)
		{
			if (present.Category == 4)
			{
				var items = (Dictionary<string, object>)amounts["item"];
				var key = present.ItemId.ToString(CultureInfo.InvariantCulture);
				object count;
				items[key] = (items.TryGetValue(key, out count) ? (int)count : 0) + present.Count;
				return;
			}
			var name = present.Category == 1 ? "stone" : present.Category == 2 ? "medal" : present.Category == 3 ? "card" : present.Category == 5 ? "gold" : "card_exp";
			amounts[name] = (int)amounts[name] + present.Count;
		}

		/// <summary>
		/// Gives a present to the player, unless it is cards the card box (CardCapacity) has no room
		/// for: those stay in the present box. Whether it was given.
		/// </summary>
		bool Give(PlayerState player, PresentState present, DateTime now)
		{
			switch (present.Category)
			{
			case 1:
				player.Stones += present.Count;
				break;
			case 2:
				player.Medal += present.Count;
				break;
			case 3:
				if (player.Cards.Count + present.Count > player.CardCapacity)
				{
					return false;
				}
				var maxLevel = ToInt(MasterRow("MstCardStatus", "mcs_id", present.ItemId)["mcs_maxlevel"]);
				for (var i = 0; i < present.Count; i++)
				{
					player.AddCard(present.ItemId, maxLevel).Level = present.Level;
				}
				break;
			case 4:
				int count;
				player.Items.TryGetValue(present.ItemId, out count);
				player.Items[present.ItemId] = count + present.Count;
				break;
			case 5:
				player.Gold += present.Count;
				break;
			case 6:
				player.CardExp += present.Count;
				break;
			}
			present.ReceiveDate = now;
			return true;
		}

		/// <summary>
		/// Receives the present present_id (mode 1) or every present waiting (mode 3), or deletes
		/// the received present present_id from the history (mode 2). The result tells what was
		/// given and what stayed in the box for want of room, beside the box as it is then. A
		/// present that is not waiting (or, to delete, not received) is error 1.
		/// </summary>
		[Api("/present_box/present_manager.php")]
		Dictionary<string, object> PresentManager(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var mode = request.Int("mode");
			var presentId = request.Int("present_id");
			var received = PresentAmounts();
			var unreceived = PresentAmounts();
			var result = new Dictionary<string, object> { { "received_list", received }, { "unreceived_list", unreceived }, { "delete_count", 0 } };
			var present = player.Presents.FirstOrDefault(x => x.Id == presentId);
			switch (mode)
			{
			case PresentReceive:
				if (present == null || !IsPending(present, now))
				{
					throw new ApiError(1, "no present " + presentId + " waiting");
				}
				AddAmount(Give(player, present, now) ? received : unreceived, present);
				result["received_info"] = new Dictionary<string, object> { { "category", present.Category }, { "id", present.ItemId }, { "count", present.Count } };
				break;
			case PresentReceiveAll:
				foreach (var x in player.Presents.Where(x => IsPending(x, now)).ToList())
				{
					AddAmount(Give(player, x, now) ? received : unreceived, x);
				}
				break;
			case PresentDelete:
				if (present == null || present.ReceiveDate == null)
				{
					throw new ApiError(1, "no present " + presentId + " received");
				}
				player.Presents.Remove(present);
				result["delete_count"] = 1;
				break;
			default:
				throw new ApiError(1, "no mode " + mode);
			}
			var reply = PresentBox(player, now);
			reply["result"] = result;
			return reply;
		}

		/// <summary>For tests: puts a present into the player's box, to wait for PresentLimit.</summary>
		public void GivePresent(string playerId, int category, int itemId, int count)
		{
			lock (Lock)
			{
				Players[playerId].AddPresent(category, itemId, count, "テスト", "テストのプレゼントです。", Now() + PresentLimit);
				SaveState();
			}
		}
	}
}
