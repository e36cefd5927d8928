using System;

namespace WebAPI
{
	/// <summary>
	/// Fields every server reply carries. The runtime reads them before the caller sees the reply:
	/// a non-zero error_code, a game_status other than Open or a version_update flag turns the
	/// reply into a WebAPIException, and server_time sets WebAPI.Time.
	/// </summary>
	public class CommonResponse
	{
		public CommonResponse()
		{
		}

		/// <summary>ResultCode.SUCCESS when the request was carried out.</summary>
		public int result_code { get; set; }

		/// <summary>0 when there is no error; otherwise the code the screens branch on.</summary>
		public int error_code { get; set; }

		/// <summary>The server's clock when it answered, "yyyy-MM-dd HH:mm:ss".</summary>
		public DateTime server_time { get; set; }

		/// <summary>A ServerStatus value; 0 (Open) while the game is playable.</summary>
		public int game_status { get; set; }

		/// <summary>Set when the client's app_version is older than the one the server requires.</summary>
		public bool version_update { get; set; }
	}

	/// <summary>
	/// Base of the replies to requests made within a session. session_id is the session the
	/// server keeps for this player; login and user creation start it, and the runtime sends it
	/// back with every later request that uses a session.
	/// </summary>
	public class SessionResponse : CommonResponse
	{
		public SessionResponse()
		{
		}

		public string session_id { get; set; }
	}

	public enum ResultCode
	{
		SUCCESS = 0,
	}

	/// <summary>
	/// The game's state as the server reports it. Any value other than Open is a maintenance state.
	/// </summary>
	public enum ServerStatus
	{
		Open = 0,
	}
}
