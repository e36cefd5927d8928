// Stand-in for the SmartBeat crash reporter: keeps the user id and the extra data, and logs them.
using System.Collections.Generic;
using UnityEngine;

namespace SmartBeat
{
	public static class SmartBeat
	{
		public static readonly Dictionary<string, string> ExtraData = new Dictionary<string, string>();

		public static string UserId { get; private set; }

		public static void addExtraData(string key, string value)
		{
			ExtraData[key] = value;
			Debug.Log("SmartBeat.addExtraData " + key + "=" + value);
		}

		public static void setUserId(string userId)
		{
			UserId = userId;
			Debug.Log("SmartBeat.setUserId " + userId);
		}
	}
}
