/*
 * Fetches two pending counts, friend approvals and presents, as plain ints on the reply. The same
 * two counts also appear inside GetMypageInfo's RecentInfo.
 */
namespace WebAPI.Gen
{
    public class GetPlayerRecent : GenAPI<GetPlayerRecent.GetPlayerRecentResponse>
    {
        public GetPlayerRecent()
        {
            useSession = true;
            url = "/player/get_player_recent.php";
        }

        public class GetPlayerRecentResponse : SessionResponse
        {
            public int friend_approving_count { get; set; }
            public int present_count { get; set; }
        }
    }
}
