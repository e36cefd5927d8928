using System;

namespace Data.Player
{
	/// <summary>
	/// One defense battle period of the day.
	/// </summary>
	public class DefenseSchedule
	{
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
	}
}
