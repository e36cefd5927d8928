namespace WebAPI.Gen
{
    /// <summary>
    /// Refills an empty box gasha whose reset is enabled, named by the gasha id of its first
    /// button.
    /// </summary>
    public class ResetBoxGasha : GenAPI<ResetBoxGasha.ResetBoxGashaResponse>
    {
        public ResetBoxGasha(int gasha_id)
        {
            useSession = true;
            url = "/gasha/reset_box_gasha.php";
            AddFormField("gasha_id", gasha_id);
        }

        public class ResetBoxGashaResponse : SessionResponse
        {
            /// <summary>
            /// The gasha id of the button whose box was refilled, empty when nothing was reset;
            /// GashaScene tells the player about a refill of a button it shows.
            /// </summary>
            public string reset_key { get; set; }
        }
    }
}
