namespace WebAPI.Gen
{
    /// <summary>
    /// Saves the versus party: its name, the five members in slot order (leader slot first), the
    /// standing position of each slot and the leader's slot, counted from 1. The server refuses it
    /// outside the event (100001, 100002) and during maintenance (100027).
    /// </summary>
    public class SetPvpPartyData : GenAPI<SetPvpPartyData.SetPvpPartyDataResponse>
    {
        public SetPvpPartyData(string party_name, int p_card_id1, int p_card_id2, int p_card_id3, int p_card_id4, int p_card_id5,
                               int position_id1, int position_id2, int position_id3, int position_id4, int position_id5, int leader)
        {
            useSession = true;
            url = "/pvp/set_pvp_party_data.php";
            AddFormField("party_name", party_name);
            AddFormField("p_card_id1", p_card_id1);
            AddFormField("p_card_id2", p_card_id2);
            AddFormField("p_card_id3", p_card_id3);
            AddFormField("p_card_id4", p_card_id4);
            AddFormField("p_card_id5", p_card_id5);
            AddFormField("position_id1", position_id1);
            AddFormField("position_id2", position_id2);
            AddFormField("position_id3", position_id3);
            AddFormField("position_id4", position_id4);
            AddFormField("position_id5", position_id5);
            AddFormField("leader", leader);
        }

        /// <summary>
        /// Nothing but the session; the client keeps the party it sent.
        /// </summary>
        public class SetPvpPartyDataResponse : SessionResponse
        {
        }
    }
}
