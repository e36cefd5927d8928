/*
 * Declares the session call to /player/give_support_bonus.php. It sends no form fields and reads
 * back two totals, total_support_count and total_support_bonus.
 */
using WebAPI;

namespace WebAPI.Gen
{
	public class GiveSupportBonus : GenAPI<GiveSupportBonus.GiveSupportBonusResponse>
	{
		public GiveSupportBonus()
		{
			this.useSession = true;
			this.url = "/player/give_support_bonus.php";
		}

		public class GiveSupportBonusResponse : SessionResponse
		{
			public int total_support_count { get; set; }

			public int total_support_bonus { get; set; }
		}
	}
}
