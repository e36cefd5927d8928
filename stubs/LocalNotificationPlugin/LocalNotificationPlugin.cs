// Stand-in for the device's local notification plug-in: keeps the scheduled notifications.
using System;
using System.Collections.Generic;

public static class LocalNotificationPlugin
{
	public static readonly List<KeyValuePair<DateTime, string>> Scheduled = new List<KeyValuePair<DateTime, string>>();

	public static void ScheduleLocalNotification(DateTime time, string message)
	{
		Scheduled.Add(new KeyValuePair<DateTime, string>(time, message));
	}

	public static void CancelLocalNotifications()
	{
		Scheduled.Clear();
	}
}
