/*
 * Requests a nonce without a session: unlike every other request class here, it sets useSession to
 * false and its reply derives from CommonResponse instead of SessionResponse.
 */
namespace WebAPI.Gen
{
    public class GetNonce : GenAPI<GetNonce.GetNonceResponse>
    {
        public GetNonce()
        {
            useSession = false;
            url = "/player/get_nonce.php";
        }

        public class GetNonceResponse : CommonResponse
        {
            public string nonce_data { get; set; }
        }
    }
}
