// Stand-in for the GrowthPush push notification service: keeps the tags and events, and logs.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores tags and events in memory and logs Initialize; other calls do nothing.
/// </summary>
public static class GrowthPush
{
	public enum Environment { Unknown, Development, Production }

	public static readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
	public static readonly List<string> Events = new List<string>();

	public static void Initialize(int applicationId, string secret, Environment environment, bool debug, string senderId)
	{
		Debug.Log("GrowthPush.Initialize " + applicationId + " " + environment);
	}

	public static void TrackEvent(string name)
	{
		Events.Add(name);
	}

	public static void SetDeviceTags() { }

	public static void ClearBadge() { }

	public static void SetTag(string name, string value)
	{
		Tags[name] = value;
	}
}
