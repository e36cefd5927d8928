using WebAPI;

namespace WebAPI.Gen
{
	/// <summary>
	/// Session-bound call for the invite screen: the code other players enter to name this player
	/// as their inviter, and how many have done so.
	/// </summary>
	public class GetInviteStatus : GenAPI<GetInviteStatus.GetInviteStatusResponse>
	{
		public GetInviteStatus()
		{
			this.useSession = true;
			this.url = "/player/get_invite_status.php";
		}

		public class GetInviteStatusResponse : SessionResponse
		{
			public string player_auth_code { get; set; }

			public int invited_count { get; set; }
		}
	}
}
