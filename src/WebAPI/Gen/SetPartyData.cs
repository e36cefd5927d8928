namespace WebAPI.Gen
{
    /// <summary>
    /// Saves the five slots of a quest party as player card ids, 0 for an empty slot.
    /// </summary>
    public class SetPartyData : GenAPI<SetPartyData.SetPartyDataResponse>
    {
        public SetPartyData(int party_id, int leader_id, int member_id1, int member_id2, int member_id3, int member_id4)
        {
            useSession = true;
            url = "/card/set_party_data.php";
            AddFormField("party_id", party_id);
            AddFormField("leader_id", leader_id);
            AddFormField("member_id1", member_id1);
            AddFormField("member_id2", member_id2);
            AddFormField("member_id3", member_id3);
            AddFormField("member_id4", member_id4);
        }

        /// <summary>
        /// Nothing but the session; the client keeps the party it sent.
        /// </summary>
        public class SetPartyDataResponse : SessionResponse
        {
        }
    }
}
