// Stand-in game server: the player's account and home screen API (nonce, user creation, login,
// my page info, defense schedule, PvP party, suspended battle, title characters, login bonus).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>The key the client joins to the player id and device id for the login hash (WebAPIConf.LoginHashKey).</summary>
		public string LoginHashKey = "LOGIN_HASH_KEY_PLACEHOLDER";

		/// <summary>What a new player starts with (the stones and medals pay the tutorial's two gasha draws).</summary>
		public int StarterStones = 50;
		public int StarterMedal = 100;
		public int StarterGold = 10000;
		public int PartyCount = 5;

		/// <summary>Nonces given out by GetNonce and not yet used by CreateUser.</summary>
		readonly HashSet<string> nonces = new HashSet<string>();

		int lastPlayerId = 100000;

		readonly Dictionary<string, List<Dictionary<string, object>>> masters = new Dictionary<string, List<Dictionary<string, object>>>();

		/// <summary>
		/// Where the players are kept between runs (the host puts it in its data folder, so a second
		/// run with the same data logs in to the same player); null keeps them in memory only.
		/// </summary>
		public string StateFile;

		/// <summary>Reads the players that StateFile holds, if any; Start calls it.</summary>
		void LoadState()
		{
			if (StateFile == null || Players.Count > 0 || !File.Exists(StateFile))
			{
				return;
			}
			using (var stream = File.OpenRead(StateFile))
			{
				var players = (Dictionary<string, PlayerState>)new BinaryFormatter().Deserialize(stream);
				lock (Lock)
				{
					foreach (var player in players.Values)
					{
						Players[player.PlayerId] = player;
						lastPlayerId = Math.Max(lastPlayerId, int.Parse(player.PlayerId, CultureInfo.InvariantCulture));
					}
				}
			}
		}

		/// <summary>Writes the players to StateFile after each request; a state type left unserializable is reported, not fatal.</summary>
		void SaveState()
		{
			if (StateFile == null)
			{
				return;
			}
			try
			{
				using (var stream = File.Create(StateFile))
				{
					new BinaryFormatter().Serialize(stream, Players);
				}
			}
			catch (SerializationException ex)
			{
				Console.Error.WriteLine("GameServer: players not saved: " + ex.Message);
			}
		}

		/// <summary>The rows of a master table of data/storage/Master, as the client downloads them.</summary>
		public List<Dictionary<string, object>> Master(string table)
		{
			List<Dictionary<string, object>> rows;
			if (!masters.TryGetValue(table, out rows))
			{
				var json = (List<object>)Json.Deserialize(File.ReadAllText(Path.Combine(Path.Combine(StorageRoot, "Master"), table + ".json"), Encoding.UTF8));
				rows = json.Cast<Dictionary<string, object>>().ToList();
				masters[table] = rows;
			}
			return rows;
		}

		/// <summary>The row of a master table whose key column has the value (compared as text).</summary>
		public Dictionary<string, object> MasterRow(string table, string key, object value)
		{
			var text = Convert.ToString(value, CultureInfo.InvariantCulture);
			return Master(table).FirstOrDefault(row => Convert.ToString(row[key], CultureInfo.InvariantCulture) == text);
		}

		static int ToInt(object value)
		{
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		/// <summary>An int setting of MstSettingParams.</summary>
		int Setting(string key)
		{
			return int.Parse((string)MasterRow("MstSettingParams", "sp_key", key)["sp_value"], CultureInfo.InvariantCulture);
		}

		static string Date(DateTime time)
		{
			return time.ToString(DateFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>For tests: the ids of the players the server holds.</summary>
		public string[] PlayerIds()
		{
			lock (Lock)
			{
				return Players.Keys.ToArray();
			}
		}

		/// <summary>For tests: a player's tutorial status, name, card count and device id, or null for an unknown player.</summary>
		public string[] PlayerSummary(string playerId)
		{
			lock (Lock)
			{
				PlayerState player;
				if (!Players.TryGetValue(playerId, out player))
				{
					return null;
				}
				return new[] { player.TutorialStatus, player.Name, player.Cards.Count.ToString(CultureInfo.InvariantCulture), player.PlatformId };
			}
		}

		/// <summary>For tests: marks the player's tutorial steps from 1 to lastFlag done.</summary>
		public void FinishTutorial(string playerId, int lastFlag)
		{
			lock (Lock)
			{
				var player = Players[playerId];
				for (var flag = 1; flag <= lastFlag; flag++)
				{
					player.FinishTutorial(flag);
				}
				SaveState();
			}
		}

		/// <summary>For tests: sets the player's exp.</summary>
		public void SetExp(string playerId, int exp)
		{
			lock (Lock)
			{
				Players[playerId].Exp = exp;
				SaveState();
			}
		}

		/// <summary>A one-time value that CreateUser must send back.</summary>
		[Api("/player/get_nonce.php", Session = false)]
		Dictionary<string, object> GetNonce(ApiRequest request)
		{
			var nonce = Guid.NewGuid().ToString("N");
			nonces.Add(nonce);
			return new Dictionary<string, object> { { "nonce_data", nonce } };
		}

		/// <summary>
		/// A new player for the device, with the starter cards (the rarity 1 cards of MstCardInfo),
		/// the first party made of them, AP and party cost of level 1 (MstPlayerLevel) and no
		/// tutorial step done. The reply starts the player's session.
		/// </summary>
		[Api("/player/create_user.php", Session = false)]
		Dictionary<string, object> CreateUser(ApiRequest request)
		{
			var nonce = request.String("nonce_data");
			if (nonce == null || !nonces.Remove(nonce))
			{
				throw new ApiError(90002, "unknown nonce");
			}
			var platformId = request.String("platform_id");
			if (string.IsNullOrEmpty(platformId))
			{
				throw new ApiError(90002, "no platform id");
			}

			var now = Now();
			var level = MasterRow("MstPlayerLevel", "mpl_level", 1);
			var player = new PlayerState
			{
				PlayerId = (++lastPlayerId).ToString(CultureInfo.InvariantCulture),
				PlatformId = platformId,
				PlatformType = request.Int("platform_type"),
				Stones = StarterStones,
				Medal = StarterMedal,
				Gold = StarterGold,
				MaxAP = ToInt(level["mpl_ap"]),
				RecoveryTime = now,
				PvpRecoveryTime = now,
				InformationReadDate = now,
				PartyCost = ToInt(level["mpl_cost"]),
			};
			foreach (var info in Master("MstCardInfo").Where(row => ToInt(row["mci_rarity"]) == 1))
			{
				var status = MasterRow("MstCardStatus", "mcs_id", info["mci_id"]);
				player.AddCard(ToInt(info["mci_id"]), ToInt(status["mcs_maxlevel"]));
			}
			var cards = player.Cards.Keys.ToArray();
			for (var id = 1; id <= PartyCount; id++)
			{
				// Every party has a leader (the editor keeps one in each); the first party the first five cards.
				player.Parties.Add(id, new PartyState { Id = id, Name = "パーティ" + id, Selected = id == 1, Leader = cards.Length > 0 ? cards[0] : 0 });
			}
			var first = player.Parties[1];
			first.Member1 = cards.Length > 1 ? cards[1] : 0;
			first.Member2 = cards.Length > 2 ? cards[2] : 0;
			first.Member3 = cards.Length > 3 ? cards[3] : 0;
			first.Member4 = cards.Length > 4 ? cards[4] : 0;
			player.DefenseSchedule.Add(new DefensePeriod { Start = TimeSpan.FromHours(12), End = TimeSpan.FromHours(13) });
			player.DefenseSchedule.Add(new DefensePeriod { Start = TimeSpan.FromHours(20), End = TimeSpan.FromHours(21) });
			Players.Add(player.PlayerId, player);

			return new Dictionary<string, object>
			{
				{ "player_id", player.PlayerId },
				{ "session_id", StartSession(player) },
			};
		}

		/// <summary>
		/// Starts a session for a player of this server. The device id must be the one the account
		/// belongs to (else 90201: play cannot go on on this device), and auth_hash the MD5 (lowercase
		/// hex) of "player_id,platform_id,LoginHashKey", as the client's PlayerDataManager makes it.
		/// </summary>
		[Api("/player/login.php", Session = false)]
		Dictionary<string, object> Login(ApiRequest request)
		{
			var playerId = request.String("player_id") ?? string.Empty;
			var platformId = request.String("platform_id") ?? string.Empty;
			PlayerState player;
			if (!Players.TryGetValue(playerId, out player))
			{
				throw new ApiError(90003, "unknown player");
			}
			if (request.String("auth_hash") != Md5(string.Join(",", new[] { playerId, platformId, LoginHashKey })))
			{
				throw new ApiError(90003, "wrong login hash");
			}
			if (player.PlatformId != platformId)
			{
				throw new ApiError(90201, "the account belongs to another device");
			}
			return new Dictionary<string, object> { { "session_id", StartSession(player) } };
		}

		static string Md5(string text)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
				var sb = new StringBuilder();
				foreach (var b in hash)
				{
					sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
				}
				return sb.ToString();
			}
		}

		/// <summary>The sections named in mypage_key_list: player, card, party, item, recent, banner, pvp.</summary>
		[Api("/game/get_mypage_info.php")]
		Dictionary<string, object> GetMypageInfo(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var info = new Dictionary<string, object>();
			foreach (var key in (request.Get("mypage_key_list") as List<object> ?? new List<object>()).Cast<string>())
			{
				switch (key)
				{
				case "player":
					info["player_info"] = PlayerInfo(player, now);
					break;
				case "card":
					info["card_list"] = player.Cards.Values.ToDictionary(card => card.Id.ToString(CultureInfo.InvariantCulture), card => (object)new Dictionary<string, object>
					{
						{ "mt_card_id", card.MasterCardId },
						{ "exp", card.Exp },
						{ "level", card.Level },
						{ "max_level", card.MaxLevel },
						{ "special_skill_level", card.SkillLevel },
						{ "protect_flag", card.Protected ? 1 : 0 },
						{ "new_flg", card.New ? 1 : 0 },
					});
					break;
				case "party":
					info["party_info"] = player.Parties.Values.ToDictionary(party => party.Id.ToString(CultureInfo.InvariantCulture), party => (object)new Dictionary<string, object>
					{
						{ "party_name", party.Name },
						{ "select_flag", party.Selected ? 1 : 0 },
						{ "leader_id", party.Leader },
						{ "member_id1", party.Member1 },
						{ "member_id2", party.Member2 },
						{ "member_id3", party.Member3 },
						{ "member_id4", party.Member4 },
					});
					break;
				case "item":
					info["item_list"] = player.Items.ToDictionary(item => item.Key.ToString(CultureInfo.InvariantCulture), item => (object)new Dictionary<string, object> { { "item_count", item.Value } });
					break;
				case "recent":
					info["recent_info"] = new Dictionary<string, object>
					{
						{ "friend_approving_count", FriendApprovingCount(player) },
						{ "present_count", player.Presents.Count(present => present.ReceiveDate == null && present.ReceiveLimit > now) },
						{ "defense_area_flg", player.DefenseSchedule.Any(period => now.TimeOfDay >= period.Start && now.TimeOfDay < period.End) },
						{ "information_flg", HasNewInformation(player, now) ? 1 : 0 },
					};
					break;
				case "banner":
					info["banner_list"] = Banners.Where(banner => banner.Open <= now && now < banner.Close).ToDictionary(banner => banner.Id.ToString(CultureInfo.InvariantCulture), banner => (object)new Dictionary<string, object>
					{
						{ "category", banner.Category },
						{ "banner_img", banner.Image },
						{ "open_datetime", Date(banner.Open) },
						{ "close_datetime", Date(banner.Close) },
						{ "link_id", banner.LinkId },
						{ "link_url", banner.LinkUrl },
						{ "link_param", banner.LinkParam },
						{ "order", banner.Order },
					});
					break;
				case "pvp":
					info["pvp_info"] = PvpInfo(player, now);
					break;
				}
			}
			return new Dictionary<string, object> { { "mypage_info", info } };
		}

		Dictionary<string, object> PlayerInfo(PlayerState player, DateTime now)
		{
			return new Dictionary<string, object>
			{
				{ "name", player.Name },
				{ "level", player.Level },
				{ "exp", player.Exp },
				{ "card_exp", player.CardExp },
				{ "grade", player.Grade },
				{ "grade_point", player.GradePoint },
				{ "stones", player.Stones },
				{ "gold", player.Gold },
				{ "medal", player.Medal },
				{ "ap", player.ApAt(now, Setting("ACTION_POINT_RECOVERY_INTERVAL_TIME")) },
				{ "max_ap", player.MaxAP },
				{ "recovery_time", Date(player.RecoveryTime > now ? player.RecoveryTime : now) },
				{ "party_cost", player.PartyCost },
				{ "card_capacity", player.CardCapacity },
				{ "friend_capacity", player.FriendCapacity },
				{ "birthday_regist_flag", player.BirthdayRegistFlag },
				{ "tutorial_status", player.TutorialStatus },
				{ "invite_count", player.InviteCount },
			};
		}

		/// <summary>Friend requests waiting for this player's answer (Friend.cs).</summary>
		int FriendApprovingCount(PlayerState player)
		{
			return ApprovalWait(player).Count();
		}

		/// <summary>
		/// The PvP season (PvpStart to PvpEnd: status 3 before, 1 during, 2 after), the player's
		/// PvP AP out of PVP_MAX_BATTLE_AP, and whether PvP is unlocked.
		/// </summary>
		Dictionary<string, object> PvpInfo(PlayerState player, DateTime now)
		{
			return new Dictionary<string, object>
			{
				{ "pvp_ap", PvpAp(player, now) },
				{ "pvp_status", PvpStatus(now) },
				{ "next_recovery_date", Date(player.PvpRecoveryTime > now ? player.PvpRecoveryTime : now) },
				{ "start_date", Date(PvpStart) },
				{ "end_date", Date(PvpEnd) },
				{ "unlock_condition", player.PvpUnlocked ? 1 : 0 },
			};
		}

		/// <summary>The PvP season.</summary>
		public DateTime PvpStart = DateTime.Today.AddDays(-1);
		public DateTime PvpEnd = DateTime.Today.AddDays(6).AddHours(22);

		/// <summary>A banner of the home screen; Image is a path on the storage server.</summary>
		[Serializable]
		public class Banner
		{
			public int Id;
			public int Category;
			public string Image;
			public DateTime Open;
			public DateTime Close;
			public string LinkId = string.Empty;
			public string LinkUrl = string.Empty;
			public int LinkParam;
			public int Order;
		}

		/// <summary>The home screen's banners; those open at the time are sent.</summary>
		public readonly List<Banner> Banners = new List<Banner>
		{
			new Banner { Id = 1, Category = 1, Image = "/Banner/banner_gasha.png", Open = new DateTime(2015, 1, 1), Close = new DateTime(2099, 12, 31), LinkId = "GashaScene", Order = 1 },
			new Banner { Id = 2, Category = 1, Image = "/Banner/banner_quest.png", Open = new DateTime(2015, 1, 1), Close = new DateTime(2099, 12, 31), LinkId = "QuestScene", Order = 2 },
		};

		/// <summary>Today's defense periods of the player, in start order.</summary>
		[Api("/quest/get_todays_defense_schedule.php")]
		Dictionary<string, object> GetTodaysDefenseSchedule(ApiRequest request)
		{
			var today = Now().Date;
			return new Dictionary<string, object>
			{
				{ "defense_schedule", request.Player.DefenseSchedule.OrderBy(period => period.Start).Select(period => (object)new Dictionary<string, object>
					{
						{ "defense_start_date", Date(today + period.Start) },
						{ "defense_end_date", Date(today + period.End) },
					}).ToList() },
			};
		}

		/// <summary>The PvP party by slot; 100008 while the player has never made one.</summary>
		[Api("/pvp/get_pvp_party.php")]
		Dictionary<string, object> GetPvpParty(ApiRequest request)
		{
			var player = request.Player;
			if (player.PvpParty == null)
			{
				throw new ApiError(100008, "no PvP party");
			}
			return new Dictionary<string, object>
			{
				{ "party_name", player.PvpParty.Name },
				{ "party_info", PvpPartyInfo(player) },
			};
		}

		/// <summary>Whether a battle was left unfinished, and of which kind (1 quest, 2 PvP).</summary>
		[Api("/quest/check_tmp_battle.php")]
		Dictionary<string, object> CheckTmpBattle(ApiRequest request)
		{
			return new Dictionary<string, object>
			{
				{ "exist", request.Player.TmpBattleType != 0 },
				{ "type", request.Player.TmpBattleType },
			};
		}

		/// <summary>The title's characters by key, in TitleScene's order; a character shows once the player owns a card of it.</summary>
		static readonly string[] TitleCharacters = { "Yuichiro", "Shinoa", "Kimizuki", "Yoichi", "Mitsuba" };

		[Api("/player/get_title_character.php")]
		Dictionary<string, object> GetTitleCharacter(ApiRequest request)
		{
			var owned = new HashSet<string>(request.Player.Cards.Values.Select(card => (string)MasterRow("MstCardInfo", "mci_id", card.MasterCardId)["mci_name"]));
			var view = new Dictionary<string, object>();
			for (var i = 0; i < TitleCharacters.Length; i++)
			{
				view[(i + 1).ToString(CultureInfo.InvariantCulture)] = owned.Contains(TitleCharacters[i]) ? 1 : 0;
			}
			return new Dictionary<string, object> { { "view_characters", view } };
		}

		/// <summary>A login bonus: Count of a thing of Category (LIMIT_SHOP_ITEM_TYPE) of master id Id.</summary>
		[Serializable]
		public class Bonus
		{
			public int Category;
			public int Id;
			public int Count;
		}

		/// <summary>The login bonus sheet, one bonus a day; after the last day it starts again.</summary>
		public readonly List<Bonus> LoginBonusSheet = new List<Bonus>
		{
			new Bonus { Category = 5, Count = 1000 },
			new Bonus { Category = 4, Id = 501001, Count = 1 },
			new Bonus { Category = 1, Count = 5 },
			new Bonus { Category = 5, Count = 2000 },
			new Bonus { Category = 4, Id = 501002, Count = 1 },
			new Bonus { Category = 6, Count = 500 },
			new Bonus { Category = 1, Count = 10 },
		};

		/// <summary>How long a bonus waits in the present box.</summary>
		public TimeSpan PresentLimit = TimeSpan.FromDays(30);

		/// <summary>
		/// The first call of a server day counts a login day and puts that day's bonus of the sheet
		/// into the present box (now_days is its day on the sheet, 0 when today was counted
		/// already). A title bonus earned since is announced and put there too.
		/// </summary>
		[Api("/player/login_first_update.php")]
		Dictionary<string, object> LoginFirstUpdate(ApiRequest request)
		{
			var player = request.Player;
			var now = Now();
			var nowDays = 0;
			if (player.LastLoginDate != now.Date)
			{
				player.LastLoginDate = now.Date;
				player.LoginDays++;
				nowDays = (player.LoginDays - 1) % LoginBonusSheet.Count + 1;
				var bonus = LoginBonusSheet[nowDays - 1];
				player.AddPresent(bonus.Category, bonus.Id, bonus.Count, "ログインボーナス", string.Format("通算{0}日目のログインボーナスです。", player.LoginDays), now + PresentLimit);
			}
			var sheet = new Dictionary<string, object>();
			for (var day = 1; day <= LoginBonusSheet.Count; day++)
			{
				var bonus = LoginBonusSheet[day - 1];
				sheet[day.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object> { { "category", bonus.Category }, { "id", bonus.Id }, { "num", bonus.Count } };
			}

			var title = new Dictionary<string, object> { { "category", 0 }, { "id", 0 }, { "num", 0 } };
			if (player.TitleBonus != null)
			{
				var bonus = player.TitleBonus;
				player.TitleBonus = null;
				bonus.Id = player.NextPresentId++;
				player.Presents.Add(bonus);
				title = new Dictionary<string, object> { { "category", bonus.Category }, { "id", bonus.ItemId }, { "num", bonus.Count } };
			}

			return new Dictionary<string, object>
			{
				{ "login_bonus_info", new Dictionary<string, object> { { "now_days", nowDays }, { "sheat", sheet } } },
				{ "new_information_flg", HasNewInformation(player, now) ? 1 : 0 },
				{ "title_bonus_info", title },
			};
		}

		/// <summary>
		/// Gives the card exp earned as others' supporter (SupportBonus, for SupportCount supports)
		/// as a present, and starts counting again.
		/// </summary>
		[Api("/player/give_support_bonus.php")]
		Dictionary<string, object> GiveSupportBonus(ApiRequest request)
		{
			var player = request.Player;
			var count = player.SupportCount;
			var bonus = player.SupportBonus;
			if (count > 0)
			{
				player.AddPresent(6, 0, bonus, "サポート報酬", string.Format("サポート{0}回分の報酬です。", count), Now() + PresentLimit);
			}
			player.SupportCount = 0;
			player.SupportBonus = 0;
			return new Dictionary<string, object>
			{
				{ "total_support_count", count },
				{ "total_support_bonus", bonus },
			};
		}
	}
}
