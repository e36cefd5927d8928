using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Settings kept on the device in DataStorage.Prefs: the player id and device id used to log in,
/// the volumes, the push notification switches and the card list's sort order. Load reads the
/// saved copy (defaults when there is none); changes last once Save is called.
/// </summary>
public class PlayerOption
{
	const string StorageKey = "PlayerOption";

	public string PlayerID;
	public string DeviceID;
	public float BgmVolume = 1f;
	public float SeVolume = 1f;
	public float VoieVolume = 1f;
	public bool PushInformation = true;
	public bool PushRecovery = true;
	public bool PushPvpRecovery = true;
	public CardListView.SortType CardListSortType = CardListView.SortType.ID;

	public static PlayerOption Load()
	{
		var option = new PlayerOption();
		var data = DataStorage.Prefs.Load(StorageKey);
		if (data == null)
		{
			return option;
		}

		// One "name=value" line per setting; unknown names are skipped.
		var values = new Dictionary<string, string>();
		foreach (var line in Encoding.UTF8.GetString(data).Split('\n'))
		{
			var separator = line.IndexOf('=');
			if (separator > 0)
			{
				values[line.Substring(0, separator)] = line.Substring(separator + 1);
			}
		}

		string value;
		if (values.TryGetValue("PlayerID", out value)) option.PlayerID = value;
		if (values.TryGetValue("DeviceID", out value)) option.DeviceID = value;
		if (values.TryGetValue("BgmVolume", out value)) option.BgmVolume = float.Parse(value, CultureInfo.InvariantCulture);
		if (values.TryGetValue("SeVolume", out value)) option.SeVolume = float.Parse(value, CultureInfo.InvariantCulture);
		if (values.TryGetValue("VoieVolume", out value)) option.VoieVolume = float.Parse(value, CultureInfo.InvariantCulture);
		if (values.TryGetValue("PushInformation", out value)) option.PushInformation = bool.Parse(value);
		if (values.TryGetValue("PushRecovery", out value)) option.PushRecovery = bool.Parse(value);
		if (values.TryGetValue("PushPvpRecovery", out value)) option.PushPvpRecovery = bool.Parse(value);
		if (values.TryGetValue("CardListSortType", out value)) option.CardListSortType = (CardListView.SortType)Enum.Parse(typeof(CardListView.SortType), value);
		return option;
	}

	public void Save()
	{
		var text = new StringBuilder();
		// An empty id is saved as an empty value and read back as "", which DataExists treats as
		// no data.
		text.Append("PlayerID=").Append(PlayerID).Append('\n');
		text.Append("DeviceID=").Append(DeviceID).Append('\n');
		text.Append("BgmVolume=").Append(BgmVolume.ToString(CultureInfo.InvariantCulture)).Append('\n');
		text.Append("SeVolume=").Append(SeVolume.ToString(CultureInfo.InvariantCulture)).Append('\n');
		text.Append("VoieVolume=").Append(VoieVolume.ToString(CultureInfo.InvariantCulture)).Append('\n');
		text.Append("PushInformation=").Append(PushInformation).Append('\n');
		text.Append("PushRecovery=").Append(PushRecovery).Append('\n');
		text.Append("PushPvpRecovery=").Append(PushPvpRecovery).Append('\n');
		text.Append("CardListSortType=").Append(CardListSortType).Append('\n');
		DataStorage.Prefs.Write(StorageKey, Encoding.UTF8.GetBytes(text.ToString()));
	}
}
