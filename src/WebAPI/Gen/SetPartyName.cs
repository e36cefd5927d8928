namespace WebAPI.Gen
{
    /// <summary>
    /// Renames a quest party. The server refuses a name with a forbidden word (90101), an empty
    /// one (90102, 90103) and one that is too long (90505).
    /// </summary>
    public class SetPartyName : GenAPI<SetPartyName.SetPartyNameResponse>
    {
        public SetPartyName(int party_id, string party_name)
        {
            useSession = true;
            url = "/card/set_party_name.php";
            AddFormField("party_id", party_id);
            AddFormField("party_name", party_name);
        }

        /// <summary>
        /// Nothing but the session; the client keeps the name it sent.
        /// </summary>
        public class SetPartyNameResponse : SessionResponse
        {
        }
    }
}
