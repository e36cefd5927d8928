using System;

namespace WebAPI
{
	/// <summary>
	/// A reply that the server marked as failed (error_code), or that says the game is not open or
	/// that the client must be updated.
	/// </summary>
	public class WebAPIException : Exception
	{
		public WebAPIException(string message, CommonResponse response)
			: base(message ?? string.Format("WebAPI error: error_code={0}, game_status={1}, version_update={2}", response.error_code, response.game_status, response.version_update))
		{
			ErrorCode = response.error_code;
			GameStatus = (ServerStatus)response.game_status;
			ServerVersionUpdate = response.version_update;
		}

		public int ErrorCode { get; private set; }

		public ServerStatus GameStatus { get; private set; }

		public bool ServerVersionUpdate { get; private set; }
	}
}
