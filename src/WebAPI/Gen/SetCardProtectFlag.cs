namespace WebAPI.Gen
{
    /// <summary>
    /// Locks (protect_flag 1) or unlocks (0) one player card; a locked card cannot be sold or fed.
    /// </summary>
    public class SetCardProtectFlag : GenAPI<SetCardProtectFlag.SetCardProtectFlagResponse>
    {
        public SetCardProtectFlag(int card_id, int protect_flag)
        {
            useSession = true;
            url = "/card/set_card_protect_flag.php";
            AddFormField("card_id", card_id);
            AddFormField("protect_flag", protect_flag);
        }

        /// <summary>
        /// Nothing but the session; the client flips Card.Protected itself.
        /// </summary>
        public class SetCardProtectFlagResponse : SessionResponse
        {
        }
    }
}
