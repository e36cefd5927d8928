// Stand-in game server: the /game API (version check, game status).
using System.Collections.Generic;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// The boot check. url and path stay empty (no review server to redirect to); a client
		/// older than RequiredAppVersion gets version_update.
		/// </summary>
		[Api("/game/check_game_version.php", Session = false)]
		Dictionary<string, object> CheckGameVersion(ApiRequest request)
		{
			return new Dictionary<string, object>
			{
				{ "url", string.Empty },
				{ "path", string.Empty },
				{ "version_update", IsOlder(request.String("client_app_version") ?? string.Empty, RequiredAppVersion) },
			};
		}

		/// <summary>
		/// Puts the game into maintenance or opens it again (for a test or the host): while set,
		/// every reply carries game_status 1, which the client takes as maintenance.
		/// </summary>
		public bool Maintenance
		{
			get { lock (Lock) return GameStatus != 0; }
			set { lock (Lock) GameStatus = value ? 1 : 0; }
		}

		/// <summary>The maintenance screen's reconnect check; game_status is one of the common fields.</summary>
		[Api("/game/get_game_status.php", Session = false)]
		Dictionary<string, object> GetGameStatus(ApiRequest request)
		{
			return new Dictionary<string, object>();
		}
	}
}
