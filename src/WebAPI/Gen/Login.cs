/*
 * Declares the /player/login.php call, the only one in these files built with useSession false. It
 * sends player_id, platform_id and auth_hash as form fields.
 */
using WebAPI;

namespace WebAPI.Gen
{
	public class Login : GenAPI<Login.LoginResponse>
	{
		public Login(string player_id, string platform_id, string auth_hash)
		{
			this.useSession = false;
			this.url = "/player/login.php";
			AddFormField("player_id", player_id);
			AddFormField("platform_id", platform_id);
			AddFormField("auth_hash", auth_hash);
		}

		/// <summary>
		/// Declares no members of its own, so only what SessionResponse declares is available.
		/// </summary>
		public class LoginResponse : SessionResponse
		{
		}
	}
}
