/*
 * Declares the session call to /player/login_first_update.php. The reply holds login-bonus data
 * with a per-day sheat table, a new_information_flg and a single title bonus.
 */
using WebAPI;

namespace WebAPI.Gen
{
	public class LoginFirstUpdate : GenAPI<LoginFirstUpdate.LoginFirstUpdateResponse>
	{
		public LoginFirstUpdate()
		{
			this.useSession = true;
			this.url = "/player/login_first_update.php";
		}

		public class LoginFirstUpdateResponse : SessionResponse
		{
			public LoginBonusInfo login_bonus_info { get; set; }

			public int new_information_flg { get; set; }

			public TitleBonusInfo title_bonus_info { get; set; }

			public class LoginBonusInfo
			{
				public int now_days { get; set; }

				public HashResponse<Sheat> sheat { get; set; }
			}

			/// <summary>
			/// Has the same three properties as TitleBonusInfo but is a distinct type.
			/// </summary>
			public class Sheat
			{
				public int category { get; set; }

				public int id { get; set; }

				public int num { get; set; }
			}

			public class TitleBonusInfo
			{
				public int category { get; set; }

				public int id { get; set; }

				public int num { get; set; }
			}
		}
	}
}
