// Stand-in game server: one player's state, kept in memory.
using System;
using System.Collections.Generic;

namespace GameServer
{
	/// <summary>
	/// What the server keeps for one player. It grows with the requests that read or change it.
	/// Server.StateFile keeps it between runs with the binary formatter, so the classes it holds
	/// are [Serializable].
	/// </summary>
	[Serializable]
	public class PlayerState
	{
		/// <summary>Steps of the tutorial: one character per TutorialFlag (1 to 29), '0' while not done.</summary>
		public const int TutorialFlagCount = 29;

		public string PlayerId;

		/// <summary>The device id and platform (0 Android, 1 iOS, 2 other) that created or last took over the account; Login checks the device id.</summary>
		public string PlatformId;
		public int PlatformType;

		public string Name = string.Empty;
		public int Level = 1;
		public int Exp;
		public int CardExp;
		// MstGrade's ids lie just above 401000, as the client's grade icons count them.
		public int Grade = 401001;
		public int GradePoint;
		public int Stones;
		public int Gold;
		public int Medal;

		/// <summary>AP is kept as the time it is full again: MaxAP less one point per recovery interval still to run.</summary>
		public int MaxAP;
		public DateTime RecoveryTime;

		public int PartyCost;
		public int CardCapacity = 100;
		public int FriendCapacity = 20;
		public int BirthdayRegistFlag;
		public int InviteCount;

		/// <summary>Flag n is character n-1; see TutorialFlag in the client.</summary>
		public string TutorialStatus = new string('0', TutorialFlagCount);

		/// <summary>Cards by player card id; NextCardId is the id the next new card gets.</summary>
		public readonly SortedDictionary<int, CardState> Cards = new SortedDictionary<int, CardState>();
		public int NextCardId = 1;

		/// <summary>Quest parties by party id.</summary>
		public readonly SortedDictionary<int, PartyState> Parties = new SortedDictionary<int, PartyState>();

		/// <summary>Item counts by item id (MstItem).</summary>
		public readonly SortedDictionary<int, int> Items = new SortedDictionary<int, int>();

		/// <summary>The PvP party; null until the player has made one (GetPvpParty answers 100008).</summary>
		public PvpPartyState PvpParty;

		/// <summary>The day's defense battle periods, as times of day.</summary>
		public readonly List<DefensePeriod> DefenseSchedule = new List<DefensePeriod>();
		/// <summary>When the player last called the vampires (a defense then), the start of the last defense it ended, and the end that the quest screen is still to show (1 defended, 2 recaptured) with its area.</summary>
		public DateTime VampireCallTime;
		public DateTime DefenseEnded;
		public int DefenseDirection, DefenseDirectionArea;

		/// <summary>The last day LoginFirstUpdate ran, and how many days the login bonus has counted.</summary>
		public DateTime LastLoginDate;
		public int LoginDays;

		/// <summary>Support bonus earned while others used this player as a supporter, not yet given.</summary>
		public int SupportCount;
		public int SupportBonus;

		/// <summary>A title (grade) bonus earned and not yet announced by LoginFirstUpdate, or null.</summary>
		public PresentState TitleBonus;

		/// <summary>The present box: what bonuses and rewards gave, kept until received.</summary>
		public readonly List<PresentState> Presents = new List<PresentState>();
		public int NextPresentId = 1;

		/// <summary>A battle left unfinished on the server: 0 none, 1 a quest battle, 2 a PvP battle (CheckTmpBattle's type).</summary>
		public int TmpBattleType;

		/// <summary>PvP AP, kept like AP as the time it is full again; PvpUnlocked once the quest that opens PvP is cleared.</summary>
		public DateTime PvpRecoveryTime;
		public bool PvpUnlocked;

		/// <summary>The quests cleared, by quest id (data/Areas.json).</summary>
		public readonly HashSet<int> ClearedQuests = new HashSet<int>();

		/// <summary>The areas that GetUserAreaList has listed to the player; an open area not among them is new.</summary>
		public readonly HashSet<int> KnownAreas = new HashSet<int>();

		// PvP league play (Pvp.cs).
		/// <summary>The PvP league (1 E to 5 A) and its ranking points; a league spans PvpLeaguePoints points from 1000 up.</summary>
		public int PvpLeague = 1;
		public int PvpPoint = 1000;
		/// <summary>The season's wins (perfect: by the kill count), losses, enemies defeated and streaks; the totals of all seasons.</summary>
		public int PvpPerfectWins, PvpWins, PvpLoses, PvpDefeats, PvpWinStreak, PvpBestWinStreak;
		public int PvpTotalPerfectWins, PvpTotalWins, PvpTotalLoses, PvpTotalDefeats;
		/// <summary>The league left at the last league change and how (1 down, 3 up), until the lobby is told; 0 for none.</summary>
		public int PvpLeagueChange;
		public int PvpPrevLeague;
		/// <summary>The PvP battles fought, oldest first, and the one begun and not yet ended or retired (or null).</summary>
		public readonly List<PvpHistoryState> PvpHistory = new List<PvpHistoryState>();
		public PvpBattleState PvpBattle;
		/// <summary>How many times the PvP item (団結力アップ) was used since its count was last reset; each use costs more gold.</summary>
		public int PvpItemUseCount;

		public bool IsTutorialFinished(int flag)
		{
			return flag >= 1 && flag <= TutorialStatus.Length && TutorialStatus[flag - 1] != '0';
		}

		/// <summary>Marks one tutorial step done.</summary>
		public void FinishTutorial(int flag)
		{
			if (flag < 1 || flag > TutorialStatus.Length)
			{
				throw new ApiError(1, "no tutorial flag " + flag);
			}
			var chars = TutorialStatus.ToCharArray();
			chars[flag - 1] = '1';
			TutorialStatus = new string(chars);
		}

		/// <summary>A present put into the present box.</summary>
		public PresentState AddPresent(int category, int itemId, int count, string title, string text, DateTime receiveLimit)
		{
			var present = new PresentState { Id = NextPresentId++, Category = category, ItemId = itemId, Count = count, Title = title, Text = text, ReceiveLimit = receiveLimit };
			Presents.Add(present);
			return present;
		}

		/// <summary>A new card of the master card id at level 1, with the skill at level 1.</summary>
		public CardState AddCard(int masterCardId, int maxLevel)
		{
			var card = new CardState { Id = NextCardId++, MasterCardId = masterCardId, Level = 1, MaxLevel = maxLevel, SkillLevel = 1, New = true };
			Cards.Add(card.Id, card);
			return card;
		}

		/// <summary>AP at the time: full (MaxAP, and ApOver above it) from RecoveryTime on, else one point less per interval (seconds) still to run, rounded up.</summary>
		public int ApAt(DateTime now, int interval)
		{
			var remain = (int)Math.Floor((RecoveryTime - now).TotalSeconds);
			if (remain < 1)
			{
				return MaxAP + ApOver;
			}
			return Math.Max(0, MaxAP - (remain + interval - 1) / interval);
		}

		/// <summary>Character screens: the master card ids the player has held, with the highest skill level each reached (GetCardCollectionList; cards held now count too).</summary>
		public readonly SortedDictionary<int, int> Collection = new SortedDictionary<int, int>();
		// Friends (Friend.cs): the time of the last session start, the player ids of the friends (on
		// both sides) and of the players this one has asked to be friends, in the order asked.
		public DateTime LastLoginTime;
		public readonly List<string> Friends = new List<string>();
		public readonly List<string> Applying = new List<string>();

		// The shop (Shop.cs).
		/// <summary>AP above MaxAP that stones gave; it counts while AP is full (from RecoveryTime on).</summary>
		public int ApOver;

		/// <summary>The birthday that the purchase of stones asks for (BirthdayRegistFlag 1 once registered).</summary>
		public DateTime Birthday;

		/// <summary>The stones bought for money, in the order given.</summary>
		public readonly List<ChargeState> Charges = new List<ChargeState>();

		/// <summary>The quest battle under way (Battle.cs): what BeginBattle started, until it is retired or ended; null for none.</summary>
		public QuestBattleState QuestBattle;

		/// <summary>Gasha: what is left in each box gasha's box, by screen id (Server.GashaBox fills it; null in older saves).</summary>
		public Dictionary<int, List<int>> GashaBoxes = new Dictionary<int, List<int>>();

		// The home screen's menus and the data transfer (Home.cs).

		/// <summary>When the player last read the news list; news opened later is new to the player.</summary>
		public DateTime InformationReadDate;

		/// <summary>The player's transfer code (null when none is open) and until when it can be used; how many were made on TransferCodeDay.</summary>
		public string TransferCode;
		public DateTime TransferCodeLimit;
		public DateTime TransferCodeDay;
		public int TransferCodesToday;

		// The rankings (Ranking.cs).
		/// <summary>The player's points by ranking id (Server.Rankings); a player with points in a ranking is its entrant.</summary>
		public readonly SortedDictionary<int, int> RankingPoints = new SortedDictionary<int, int>();
	}

	/// <summary>
	/// One present: Count of a thing of Category (1 stone, 2 medal, 3 card, 4 item, 5 gold, 6 card
	/// exp: LIMIT_SHOP_ITEM_TYPE in the client) whose master id is ItemId (cards and items).
	/// </summary>
	[Serializable]
	public class PresentState
	{
		public int Id;
		public int Category;
		public int ItemId;
		public int Count;
		public int Level = 1;
		public string Title = string.Empty;
		public string Text = string.Empty;
		public DateTime ReceiveLimit;
		/// <summary>Set once received.</summary>
		public DateTime? ReceiveDate;
	}

	[Serializable]
	public class CardState
	{
		public int Id;
		public int MasterCardId;
		public int Level;
		public int MaxLevel;
		public int Exp;
		public int SkillLevel;
		public bool Protected;
		public bool New;
	}

	/// <summary>A party: player card ids of the leader and four members, 0 for an empty slot.</summary>
	[Serializable]
	public class PartyState
	{
		public int Id;
		public string Name;
		public bool Selected;
		public int Leader;
		public int Member1;
		public int Member2;
		public int Member3;
		public int Member4;
	}

	/// <summary>
	/// The PvP party: player card ids by slot (1 to 5, as SetPvpPartyData's p_card_id1 to 5; 0 for
	/// an empty one), the position (1 to 5) each slot stands at, and the slot of the leader.
	/// </summary>
	[Serializable]
	public class PvpPartyState
	{
		public string Name = string.Empty;
		public readonly int[] Cards = new int[5];
		public readonly int[] Positions = { 1, 2, 3, 4, 5 };
		public int LeaderSlot = 1;
	}

	[Serializable]
	public class DefensePeriod
	{
		public TimeSpan Start;
		public TimeSpan End;
	}

	/// <summary>A PvP battle fought: the rival, the result (0 lost, 1 won) and the league it was fought in.</summary>
	[Serializable]
	public class PvpHistoryState
	{
		public string RivalId;
		public int Status;
		public DateTime Date;
		public int League;
	}

	/// <summary>A PvP battle begun: the rival, the party levels, the items used and the player's places before it.</summary>
	[Serializable]
	public class PvpBattleState
	{
		public string RivalId;
		public int PartyLevel;
		public int RivalPartyLevel;
		public DateTime Date;
		public readonly SortedDictionary<int, int> UsedItems = new SortedDictionary<int, int>();
		public bool UsedPvpItem;
		public int PreGrade;
		public int PreGradePoint;
		public int PreRank;
		public int PrePoint;
	}

	/// <summary>A purchase of stones at the store, given by BuyChargesStone: its price in yen and when it was given.</summary>
	[Serializable]
	public class ChargeState
	{
		public string ProductId;
		public string TransactionId;
		public int Price;
		public DateTime Date;
	}

	/// <summary>A quest battle begun and not yet ended (Battle.cs): its quest, party, supporter and the items it uses.</summary>
	[Serializable]
	public class QuestBattleState
	{
		public int QuestId;
		public int AreaManagerId;
		public int AreaType;
		public int PartyId;
		public int SupporterId;
		public readonly SortedDictionary<int, int> Items = new SortedDictionary<int, int>();
	}
}
