/*
 * Fetches profile data with no form fields. birthday arrives as a string rather than a DateTime,
 * and stones come as two separate ints, free_stones and charges_stones.
 */
namespace WebAPI.Gen
{
    public class GetProfile : GenAPI<GetProfile.GetProfileResponse>
    {
        public GetProfile()
        {
            useSession = true;
            url = "/player/get_profile.php";
        }

        public class GetProfileResponse : SessionResponse
        {
            public string birthday { get; set; }
            public int free_stones { get; set; }
            public int charges_stones { get; set; }
        }
    }
}
