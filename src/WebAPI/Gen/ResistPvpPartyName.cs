namespace WebAPI.Gen
{
    /// <summary>
    /// Renames the versus party. The server refuses a name with a forbidden word (90101), an empty
    /// one (90102, 90103, 100007) and one over 12 characters (90505).
    /// </summary>
    public class ResistPvpPartyName : GenAPI<ResistPvpPartyName.ResistPvpPartyNameResponse>
    {
        public ResistPvpPartyName(string party_name)
        {
            useSession = true;
            url = "/pvp/resist_pvp_party_name.php";
            AddFormField("party_name", party_name);
        }

        public class ResistPvpPartyNameResponse : SessionResponse
        {
            /// <summary>
            /// The name as the server stored it.
            /// </summary>
            public string new_party_name { get; set; }
        }
    }
}
