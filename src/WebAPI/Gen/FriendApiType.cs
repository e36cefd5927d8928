namespace WebAPI.Gen
{
	/// <summary>
	/// Actions of FriendManager, sent as its api_type field. They are int constants because some
	/// callers pass the number itself (1 to apply, 6 to search).
	/// </summary>
	public static class FriendApiType
	{
		/// <summary>Sends a friend request to the player.</summary>
		public const int FriendApplication = 1;
		/// <summary>Accepts a request the player sent.</summary>
		public const int FriendApproval = 2;
		/// <summary>Rejects a request the player sent.</summary>
		public const int FriendIgnore = 3;
		/// <summary>Ends the friendship with the player.</summary>
		public const int FriendCancel = 4;
		/// <summary>Takes back a request sent to the player.</summary>
		public const int FriendWithdrawal = 5;
		/// <summary>Looks the player up by id without changing anything.</summary>
		public const int FriendSearch = 6;
	}
}
