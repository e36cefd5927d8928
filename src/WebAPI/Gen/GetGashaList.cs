using System;

namespace WebAPI.Gen
{
    /// <summary>
    /// Returns the gasha screens on show now, each with its draw buttons.
    /// </summary>
    public class GetGashaList : GenAPI<GetGashaList.GetGashaListResponse>
    {
        public GetGashaList()
        {
            useSession = true;
            url = "/gasha/get_gasha_list.php";
        }

        public class GetGashaListResponse : SessionResponse
        {
            /// <summary>
            /// Keyed by the screen id.
            /// </summary>
            public HashResponse<GashaList> gasha_list { get; set; }

            public class GashaList
            {
                public DateTime view_open_date { get; set; }
                public DateTime view_close_date { get; set; }
                /// <summary>
                /// Image names under Gasha/, like the other images of this entry.
                /// </summary>
                public string title_img { get; set; }
                public string background_base_image { get; set; }
                /// <summary>
                /// Keyed by numeric strings giving the order of the images.
                /// </summary>
                public HashResponse<string> background_images { get; set; }
                /// <summary>
                /// Cards left in a box gasha.
                /// </summary>
                public int box_rest_count { get; set; }
                /// <summary>
                /// Nonzero when the box is refilled (ResetBoxGasha) once it is empty.
                /// </summary>
                public int box_reset_flg { get; set; }
                public int order { get; set; }
                /// <summary>
                /// Keyed by the gasha id that ExecGasha takes, in numeric order.
                /// </summary>
                public HashResponse<Execbutton> execButton { get; set; }
            }

            public class Execbutton
            {
                /// <summary>
                /// A Gasha.GashaType value.
                /// </summary>
                public int gasha_type { get; set; }
                public string title { get; set; }
                /// <summary>
                /// The pressed image is this name with "_on" added.
                /// </summary>
                public string button_img { get; set; }
                /// <summary>
                /// A Gasha.CostType value.
                /// </summary>
                public int cost_type { get; set; }
                public string cost_name { get; set; }
                /// <summary>
                /// MstItem id, read when cost_type is Item.
                /// </summary>
                public int pay_item_id { get; set; }
                public int cost { get; set; }
                /// <summary>
                /// How much of the cost the player holds.
                /// </summary>
                public int user_cost_num { get; set; }
            }
        }
    }
}
