namespace Data.Player
{
	/// <summary>
	/// The PvP party: a party whose leader is the member at LeaderIndex (0 to 4, in the order
	/// Leader, Member1..Member4).
	/// </summary>
	public class PvpParty : Party
	{
		public int LeaderIndex { get; set; }
	}
}
