namespace WebAPI
{
	/// <summary>
	/// Where the game server and the storage server are. BootScene sets both paths from AppInfo
	/// (and again if the version check redirects to another server); neither ends with '/'.
	/// </summary>
	public static class WebAPIConf
	{
		public static string ServerPath = string.Empty;

		public static string StorageServerPath = string.Empty;

		/// <summary>The asset bundle folder name under the storage server's AssetBundle folder.</summary>
		public static string Platform = "Android";

		/// <summary>
		/// Joined to the player id and device id and hashed for login; the server holds the same
		/// key. The shipped game's key is not in this code, so this is a placeholder value.
		/// </summary>
		public static readonly string LoginHashKey = "LOGIN_HASH_KEY_PLACEHOLDER";

		/// <summary>Loads bundle categories from Resources instead of the storage server.</summary>
		public static bool UseResources = false;

		/// <summary>The list of asset bundle file names and their CRCs, one "file\tcrc" a line.</summary>
		public static string CRCTableURL
		{
			get { return string.Format("{0}/AssetBundle/{1}/crc_table.txt", StorageServerPath, Platform); }
		}
	}

	public static class WebAPIController
	{
		/// <summary>While set, a reply's version_update flag is not an error.</summary>
		public static bool forceDisableVersionCheck = false;

		/// <summary>
		/// While set, a failed request is not retried. No request is retried in this runtime, so
		/// only the flag is kept.
		/// </summary>
		public static bool forceDisableRetry = false;

		/// <summary>The session of the last reply that carried one (SessionResponse.session_id).</summary>
		internal static string sessionId;

		/// <summary>The server's date at the last successful request made without checkCrossDateLine.</summary>
		internal static System.DateTime? baseDate;
	}
}
