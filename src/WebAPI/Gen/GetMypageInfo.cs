/*
 * Describes one session request to the mypage info endpoint and the shape of its reply. The
 * constructor sends the caller's key array as the single form field mypage_key_list. The reply
 * nests one MypageInfo that bundles player stats, cards, parties, items, recent counters, banners
 * and PvP status. Several nested types here repeat fields found in other request classes in this
 * namespace (PlayerInfo, PartyInfo, PvpInfo), but each is its own C# type. Values from one
 * therefore cannot be assigned to another without copying field by field.
 */
namespace WebAPI.Gen
{
    using System;

    public class GetMypageInfo : GenAPI<GetMypageInfo.GetMypageInfoResponse>
    {
        /// <summary>
        /// The whole array is handed to AddFormField as one field. Its contents are not checked
        /// here, so an empty or null array is passed on as given.
        /// </summary>
        public GetMypageInfo(string[] mypage_key_list)
        {
            useSession = true;
            url = "/game/get_mypage_info.php";
            AddFormField("mypage_key_list", mypage_key_list);
        }

        public class GetMypageInfoResponse : SessionResponse
        {
            public MypageInfo mypage_info { get; set; }
            /// <summary>
            /// Cards, parties, items and banners are wrapped in HashResponse&lt;T&gt;, while
            /// player, recent and pvp info are single objects. Code that reads the collection
            /// members has to go through that wrapper.
            /// </summary>
            public class MypageInfo
            {
                public PlayerInfo player_info { get; set; }
                public HashResponse<CardList> card_list { get; set; }
                public HashResponse<PartyInfo> party_info { get; set; }
                public HashResponse<ItemList> item_list { get; set; }
                public RecentInfo recent_info { get; set; }
                public HashResponse<BannerList> banner_list { get; set; }
                public PvpInfo pvp_info { get; set; }
            }
            /// <summary>
            /// Has the same fields as the PlayerInfo in GetPlayerData, plus invite_count. Flags
            /// such as birthday_regist_flag are ints here, not bools.
            /// </summary>
            public class PlayerInfo
            {
                public string name { get; set; }
                public int level { get; set; }
                public int exp { get; set; }
                public int card_exp { get; set; }
                public int grade { get; set; }
                public int grade_point { get; set; }
                public int stones { get; set; }
                public int gold { get; set; }
                public int medal { get; set; }
                public int ap { get; set; }
                public int max_ap { get; set; }
                public DateTime recovery_time { get; set; }
                public int party_cost { get; set; }
                public int card_capacity { get; set; }
                public int friend_capacity { get; set; }
                public int birthday_regist_flag { get; set; }
                public string tutorial_status { get; set; }
                public int invite_count { get; set; }
            }
            public class CardList
            {
                public int mt_card_id { get; set; }
                public int exp { get; set; }
                public int level { get; set; }
                public int max_level { get; set; }
                public int special_skill_level { get; set; }
                public int protect_flag { get; set; }
                public int new_flg { get; set; }
            }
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
            public class ItemList
            {
                public int item_count { get; set; }
            }
            public class RecentInfo
            {
                public int friend_approving_count { get; set; }
                public int present_count { get; set; }
                /// <summary>
                /// defense_area_flg is a bool, while the other flags in this reply, such as
                /// information_flg, are ints, so checks on the two differ in type.
                /// </summary>
                public bool defense_area_flg { get; set; }
                public int information_flg { get; set; }
            }
            public class BannerList
            {
                public int category { get; set; }
                public string banner_img { get; set; }
                public DateTime open_datetime { get; set; }
                public DateTime close_datetime { get; set; }
                public string link_id { get; set; }
                public string link_url { get; set; }
                public int link_param { get; set; }
                public int order { get; set; }
            }
            /// <summary>
            /// Holds a small subset of PvP state. GetPvpMypageData returns pvp_ap,
            /// next_recovery_date and the start and end dates along with many more fields.
            /// </summary>
            public class PvpInfo
            {
                public int pvp_ap { get; set; }
                public int pvp_status { get; set; }
                public DateTime next_recovery_date { get; set; }
                public DateTime start_date { get; set; }
                public DateTime end_date { get; set; }
                public int unlock_condition { get; set; }
            }
        }
    }
}
