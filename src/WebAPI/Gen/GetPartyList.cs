/*
 * Fetches the player's party list with no form fields and returns it as a HashResponse of
 * PartyInfo entries.
 */
namespace WebAPI.Gen
{
    public class GetPartyList : GenAPI<GetPartyList.GetPartyListResponse>
    {
        public GetPartyList()
        {
            useSession = true;
            url = "/card/get_party_list.php";
        }

        public class GetPartyListResponse : SessionResponse
        {
            public HashResponse<PartyInfo> party_info { get; set; }
            /// <summary>
            /// Field for field the same as the PartyInfo in GetMypageInfo, but a separate type, so
            /// the two are not interchangeable. Each entry holds a leader id and four member ids.
            /// </summary>
            public class PartyInfo
            {
                public string party_name { get; set; }
                public int select_flag { get; set; }
                public int leader_id { get; set; }
                public int member_id1 { get; set; }
                public int member_id2 { get; set; }
                public int member_id3 { get; set; }
                public int member_id4 { get; set; }
            }
        }
    }
}
