using System.Collections.Generic;

/// <summary>
/// The logged-in player's data as the server last sent it. PlayerDataManager fills it; screens
/// read it and change it where a request's reply says so.
/// </summary>
public static class PlayerData
{
	public static string PlayerId { get; set; }

	/// <summary>
	/// Never null, so the header can read it before login.
	/// </summary>
	public static Data.Player.Status Status { get; private set; }

	/// <summary>Cards by their player card id.</summary>
	public static readonly Dictionary<int, Data.Player.Card> Card = new Dictionary<int, Data.Player.Card>();

	/// <summary>Quest parties by party id.</summary>
	public static readonly Dictionary<int, Data.Player.Party> Party = new Dictionary<int, Data.Player.Party>();

	/// <summary>Items by item id.</summary>
	public static readonly Dictionary<int, Data.Player.Item> Item = new Dictionary<int, Data.Player.Item>();

	/// <summary>Today's defense schedule; GetDefenseSchedule replaces it.</summary>
	public static readonly List<Data.Player.DefenseSchedule> DefenseSchedule = new List<Data.Player.DefenseSchedule>();

	public static Data.Player.PvpParty PvpParty { get; private set; }

	static PlayerData()
	{
		Reset();
	}

	/// <summary>
	/// Forgets everything, as before login.
	/// </summary>
	public static void Reset()
	{
		PlayerId = null;
		Status = new Data.Player.Status();
		Card.Clear();
		Party.Clear();
		Item.Clear();
		DefenseSchedule.Clear();
		PvpParty = new Data.Player.PvpParty();
	}
}
