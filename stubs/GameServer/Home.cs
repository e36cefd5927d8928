// Stand-in game server: the home screen's menus (the news of the message box, the profile) and
// the data transfer between devices (transfer codes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// A news item of the message box: Category is MessageBoxListColumn's TYPE_ (1 to 8), Image
		/// and DetailUrl paths on the storage server.
		/// </summary>
		[Serializable]
		public class Information
		{
			public int Id;
			public int Order;
			public int Category;
			public string Image;
			public string DetailUrl;
			public DateTime Open;
			public DateTime Close;
		}

		/// <summary>The news; those open at the time are listed.</summary>
		public readonly List<Information> Informations = new List<Information>
		{
			new Information { Id = 1, Order = 1, Category = 5, Image = "/Information/info_1.png", DetailUrl = "/Information/1/index.html", Open = new DateTime(2015, 1, 1), Close = new DateTime(2099, 12, 31) },
			new Information { Id = 2, Order = 2, Category = 1, Image = "/Information/info_2.png", DetailUrl = "/Information/2/index.html", Open = new DateTime(2015, 1, 1), Close = new DateTime(2099, 12, 31) },
		};

		/// <summary>How long a transfer code can be used, and how many codes a player may make a day (a day starts at DayStartHour).</summary>
		public TimeSpan TransferCodeLifetime = TimeSpan.FromDays(7);
		public int TransferCodesPerDay = 3;
		public const int DayStartHour = 4;

		IEnumerable<Information> OpenInformations(DateTime now)
		{
			return Informations.Where(info => info.Open <= now && now < info.Close);
		}

		/// <summary>Whether news opened since the player last read the list (for a new player: since it was made).</summary>
		bool HasNewInformation(PlayerState player, DateTime now)
		{
			return OpenInformations(now).Any(info => info.Open > player.InformationReadDate);
		}

		/// <summary>For tests: a news item open from now on, of the category, with its banner and page on the storage server.</summary>
		public void PublishInformation(int category, string image, string detailUrl)
		{
			lock (Lock)
			{
				var id = Informations.Count == 0 ? 1 : Informations.Max(info => info.Id) + 1;
				Informations.Add(new Information { Id = id, Order = id, Category = category, Image = image, DetailUrl = detailUrl, Open = Now(), Close = new DateTime(2099, 12, 31) });
			}
		}

		/// <summary>The open news by id; the player has read them from now on.</summary>
		[Api("/game/get_information_list.php")]
		Dictionary<string, object> GetInformationList(ApiRequest request)
		{
			var now = Now();
			request.Player.InformationReadDate = now;
			return new Dictionary<string, object>
			{
				{ "information_list", OpenInformations(now).ToDictionary(info => info.Id.ToString(CultureInfo.InvariantCulture), info => (object)new Dictionary<string, object>
					{
						{ "order", info.Order },
						{ "category", info.Category },
						{ "banner_img", info.Image },
						{ "detail_url", info.DetailUrl },
					}) },
			};
		}

		/// <summary>
		/// The birthday ("Y-M-D", empty while none is registered) and the stones split into free and
		/// bought ones: the stones of the player's purchases, as far as they are still held (those
		/// spent are taken from the free ones first).
		/// </summary>
		[Api("/player/get_profile.php")]
		Dictionary<string, object> GetProfile(ApiRequest request)
		{
			var player = request.Player;
			var bought = player.Charges.Sum(charge => ChargesStones.Where(stone => stone.ProductId == charge.ProductId).Sum(stone => stone.Stones));
			var charges = Math.Min(player.Stones, bought);
			return new Dictionary<string, object>
			{
				{ "birthday", player.BirthdayRegistFlag == 1 ? player.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty },
				{ "free_stones", player.Stones - charges },
				{ "charges_stones", charges },
			};
		}

		/// <summary>
		/// A new transfer code for the player (the last one made is the one that counts), usable for
		/// TransferCodeLifetime; more than TransferCodesPerDay codes in a day is 91607.
		/// </summary>
		[Api("/game/create_transfer_code.php")]
		Dictionary<string, object> CreateTransferCode(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var day = now.AddHours(-DayStartHour).Date;
			if (player.TransferCodeDay != day)
			{
				player.TransferCodeDay = day;
				player.TransferCodesToday = 0;
			}
			if (player.TransferCodesToday >= TransferCodesPerDay)
			{
				throw new ApiError(91607, "too many transfer codes today");
			}
			player.TransferCodesToday++;
			player.TransferCode = NewTransferCode();
			player.TransferCodeLimit = now + TransferCodeLifetime;
			return new Dictionary<string, object>
			{
				{ "transfer_code", player.TransferCode },
				{ "time_limit", Date(player.TransferCodeLimit) },
			};
		}

		static string NewTransferCode()
		{
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			var bytes = new byte[8];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(bytes);
			}
			var sb = new StringBuilder();
			foreach (var b in bytes)
			{
				sb.Append(letters[b % letters.Length]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Moves the player to the device that sends the player id and the player's transfer code:
		/// the account then belongs to that device (the old one can no longer log in) and the code
		/// is used up. An unknown player or code is 91604, a code past its limit 91605. The reply
		/// starts the player's session.
		/// </summary>
		[Api("/game/exec_transfer.php", Session = false)]
		Dictionary<string, object> ExecTransfer(ApiRequest request)
		{
			PlayerState player;
			var code = request.String("transfer_code");
			if (!Players.TryGetValue(request.String("player_id") ?? string.Empty, out player) || player.TransferCode == null || player.TransferCode != code)
			{
				throw new ApiError(91604, "unknown transfer code");
			}
			if (player.TransferCodeLimit < Now())
			{
				throw new ApiError(91605, "transfer code expired");
			}
			var platformId = request.String("platform_id");
			if (string.IsNullOrEmpty(platformId))
			{
				throw new ApiError(90002, "no platform id");
			}
			player.PlatformId = platformId;
			player.PlatformType = request.Int("platform_type");
			player.TransferCode = null;
			return new Dictionary<string, object> { { "session_id", StartSession(player) } };
		}
	}
}
