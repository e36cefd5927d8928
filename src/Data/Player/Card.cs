namespace Data.Player
{
	/// <summary>
	/// A card the player owns. CardId is the key of its MstCardInfo and MstCardStatus rows.
	/// </summary>
	public class Card
	{
		public int Id { get; set; }
		public string CardId { get; set; }
		public int Level { get; set; }
		public int MaxLevel { get; set; }
		public int Exp { get; set; }
		public int SkillLevel { get; set; }
		public bool Protected { get; set; }
		public bool NewFlag { get; set; }
	}
}
