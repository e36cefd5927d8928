// Stand-in game server: one player's state, kept in memory.
namespace GameServer
{
	/// <summary>
	/// What the server keeps for one player. It grows with the requests that read or change it.
	/// </summary>
	public class PlayerState
	{
		public string PlayerId;
	}
}
