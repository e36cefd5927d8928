namespace Data.Player
{
	/// <summary>
	/// A party: the player card ids of the leader and four members, 0 for an empty slot.
	/// </summary>
	public class Party
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int SelectFlag { get; set; }
		public int Leader { get; set; }
		public int Member1 { get; set; }
		public int Member2 { get; set; }
		public int Member3 { get; set; }
		public int Member4 { get; set; }

		/// <summary>
		/// Empties every slot that holds the card.
		/// </summary>
		public void Remove(Card card)
		{
			if (Leader == card.Id) Leader = 0;
			if (Member1 == card.Id) Member1 = 0;
			if (Member2 == card.Id) Member2 = 0;
			if (Member3 == card.Id) Member3 = 0;
			if (Member4 == card.Id) Member4 = 0;
		}
	}
}
