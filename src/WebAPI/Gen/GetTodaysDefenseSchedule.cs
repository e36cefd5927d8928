/*
 * Declares the session call to /quest/get_todays_defense_schedule.php. The reply is an ordered
 * List of start and end DateTime pairs rather than a HashResponse.
 */
using System;
using System.Collections.Generic;
using WebAPI;

namespace WebAPI.Gen
{
	public class GetTodaysDefenseSchedule : GenAPI<GetTodaysDefenseSchedule.GetTodaysDefenseScheduleResponse>
	{
		public GetTodaysDefenseSchedule()
		{
			this.useSession = true;
			this.url = "/quest/get_todays_defense_schedule.php";
		}

		public class GetTodaysDefenseScheduleResponse : SessionResponse
		{
			public List<DefenseSchedule> defense_schedule { get; set; }

			/// <summary>
			/// Each entry holds one window, made of defense_start_date and defense_end_date.
			/// </summary>
			public class DefenseSchedule
			{
				public DateTime defense_start_date { get; set; }

				public DateTime defense_end_date { get; set; }
			}
		}
	}
}
