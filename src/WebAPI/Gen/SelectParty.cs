namespace WebAPI.Gen
{
    /// <summary>
    /// Makes the given quest party the main one (select_flag 1); the others get 0.
    /// </summary>
    public class SelectParty : GenAPI<SelectParty.SelectPartyResponse>
    {
        public SelectParty(int party_id)
        {
            useSession = true;
            url = "/card/select_party.php";
            AddFormField("party_id", party_id);
        }

        /// <summary>
        /// Nothing but the session; the client swaps the flags itself.
        /// </summary>
        public class SelectPartyResponse : SessionResponse
        {
        }
    }
}
