/*
 * Fetches the player's PvP party with no form fields. Unlike in GetPvpMypageData, the party name
 * and the slot list sit directly on the response rather than inside a PvpParty object.
 */
namespace WebAPI.Gen
{
    public class GetPvpParty : GenAPI<GetPvpParty.GetPvpPartyResponse>
    {
        public GetPvpParty()
        {
            useSession = true;
            url = "/pvp/get_pvp_party.php";
        }

        public class GetPvpPartyResponse : SessionResponse
        {
            public string party_name { get; set; }
            public HashResponse<PartyInfo> party_info { get; set; }
            /// <summary>
            /// Has the same fields as the PartyInfo types in the other PvP replies, but it is its
            /// own type.
            /// </summary>
            public class PartyInfo
            {
                public int position_id { get; set; }
                public int p_card_id { get; set; }
                public int card_id { get; set; }
                public int card_level { get; set; }
                public int card_max_level { get; set; }
                public int card_exp { get; set; }
                public int card_special_skill { get; set; }
                public int leader { get; set; }
            }
        }
    }
}
