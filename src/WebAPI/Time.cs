using System;

namespace WebAPI
{
	/// <summary>
	/// The server's clock: the server time of the last reply, plus the time that has passed on
	/// this device since it arrived. Before any reply it is the device's clock.
	/// </summary>
	public static class Time
	{
		static DateTime serverTime;
		static DateTime receivedAt;
		static bool synced;

		public static DateTime Now
		{
			get
			{
				if (!synced)
				{
					return DateTime.Now;
				}
				return serverTime + (DateTime.Now - receivedAt);
			}
		}

		internal static void Sync(DateTime time)
		{
			serverTime = time;
			receivedAt = DateTime.Now;
			synced = true;
		}
	}
}
