/*
 * Keeps one persistent object that initialises GrowthPush at launch and switches between push and
 * local notifications as the app pauses and resumes. On pause it builds a time-sorted list of
 * stamina-full and PvP-full reminders and schedules them as local notifications. On resume it
 * clears the badge and cancels them. Static helpers set GrowthPush tags for the push setting, last
 * login, payment, rank and a player group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
	private bool debug = false;

	private int applicationId = 0;

	private string secret = "YOUR_GROWTHPUSH_SECRET";

	private GrowthPush.Environment environment = GrowthPush.Environment.Production;

	private string senderId = "YOUR_SENDER_ID";

	private static readonly string MESSAGE = "スタミナが満タンですよ♪しっかり防衛してくださいね！";

	private static readonly string PVP_MESSAGE = "挑戦状が満タンだ！特務演習へ急げ！";

	private static readonly string DATETIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

	/// <summary>
	/// Group labels for SetPlayerGroupTag, picked by player id modulo their count.
	/// </summary>
	private static readonly string[] GROUP = new string[]
	{
		"A",
		"B",
		"C",
		"D",
		"E"
	};

	/// <summary>
	/// Rebuilt on each pause and keyed by fire time, so scheduling runs in chronological order.
	/// </summary>
	private SortedDictionary<DateTime, string> schedules = new SortedDictionary<DateTime, string>();

	/// <summary>
	/// DontDestroyOnLoad keeps this object, and so the pause handler, alive across scene changes;
	/// local notifications still pending from before are cancelled at start.
	/// </summary>
	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		GrowthPush.Initialize(this.applicationId, this.secret, this.environment, this.debug, this.senderId);
		GrowthPush.TrackEvent("Launch");
		GrowthPush.SetDeviceTags();
		GrowthPush.ClearBadge();
		NotificationManager.SetPushNotificationTag();
		LocalNotificationPlugin.CancelLocalNotifications();
	}

	/// <summary>
	/// Pausing schedules reminders for the time away; resuming cancels them because the player is
	/// back in the app.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			this.ScheduleLocalNotification();
		}
		else
		{
			GrowthPush.ClearBadge();
			LocalNotificationPlugin.CancelLocalNotifications();
		}
	}

	private void SetLocalNotification()
	{
		if (!PlayerOption.Load().PushRecovery)
		{
			return;
		}
		// The remaining time comes from the server clock but is added to the device clock, so the
		// reminder fires after the same duration. For example, recovery at 10:30 server time with
		// the server at 10:00 schedules the device time now plus 30 minutes. One second or less
		// left schedules nothing.
		TimeSpan t = PlayerData.Status.RecoveryTime - WebAPI.Time.Now;
		if (t.TotalSeconds <= 1.0)
		{
			return;
		}
		Debug.Log("Recovery TotalSeconds : " + t.TotalSeconds);
		this.schedules.Add(DateTime.Now + t, NotificationManager.MESSAGE);
	}

	private void SetPvpLocalNotification()
	{
		Data.Player.Status status = PlayerData.Status;
		// A PvP reminder needs PvP unlocked (condition not 0), status 1 and the player's PvP push
		// option on; failing any check skips it.
		if (status.PvpUnlockCondition == 0)
		{
			return;
		}
		if (status.PvpStatus != 1)
		{
			return;
		}
		if (!PlayerOption.Load().PushPvpRecovery)
		{
			return;
		}
		TimeSpan t = status.PvpRecoveryTime - WebAPI.Time.Now;
		if (t.TotalSeconds <= 1.0)
		{
			return;
		}
		Debug.Log("Pvp Recovery TotalSeconds : " + t.TotalSeconds);
		this.schedules.Add(DateTime.Now + t, NotificationManager.PVP_MESSAGE);
	}

	private void ScheduleLocalNotification()
	{
		// Cleared first so entries from an earlier pause are not scheduled twice.
		this.schedules.Clear();
		this.SetLocalNotification();
		this.SetPvpLocalNotification();
		foreach (KeyValuePair<DateTime, string> keyValuePair in this.schedules)
		{
			LocalNotificationPlugin.ScheduleLocalNotification(keyValuePair.Key, keyValuePair.Value);
		}
	}

	public static void SetPushNotificationTag()
	{
		// PushInformation on sends "ON"; off sends "OFF".
		string str = (!PlayerOption.Load().PushInformation) ? "OFF" : "ON";
		Debug.Log("GrowthPush.SetTag(\"PushNotification\", \"" + str + "\")");
		GrowthPush.SetTag("PushNotification", str);
	}

	public static void SetLastLoginTag(DateTime time)
	{
		// Dates are sent in DATETIME_FORMAT: year/month/day, then hour:minute:second.
		string text = time.ToString(NotificationManager.DATETIME_FORMAT);
		Debug.Log("GrowthPush.SetTag(\"soe_login_date\", \"" + text + "\")");
		GrowthPush.SetTag("soe_login_date", text);
	}

	public static void SetPayedTag()
	{
		string str = "on";
		Debug.Log("GrowthPush.SetTag(\"soe_payed\", \"" + str + "\")");
		GrowthPush.SetTag("soe_payed", str);
	}

	public static void SetPayedDateTag(DateTime time)
	{
		string text = time.ToString(NotificationManager.DATETIME_FORMAT);
		Debug.Log("GrowthPush.SetTag(\"soe_payed_date\", \"" + text + "\")");
		GrowthPush.SetTag("soe_payed_date", text);
	}

	public static void SetPlayerRankTag(int rank)
	{
		string text = rank.ToString();
		Debug.Log("GrowthPush.SetTag(\"soe_player_rank\", \"" + text + "\")");
		GrowthPush.SetTag("soe_player_rank", text);
	}

	public static void SetPlayerGroupTag()
	{
		// The player id must parse as an integer; for example, id 12 gives 12 % 5 = 2, which is
		// tag "C".
		int num = int.Parse(PlayerData.PlayerId);
		string text = NotificationManager.GROUP[num % NotificationManager.GROUP.Length];
		Debug.Log("GrowthPush.SetTag(\"soe_player_group\", \"" + text + "\")");
		GrowthPush.SetTag("soe_player_group", text);
	}
}
