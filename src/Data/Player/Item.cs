/*
 * Plain data holding an item's id together with its count.
 */
namespace Data.Player
{
	public class Item
	{
		public int Id { get; set; }
		public int Count { get; set; }
	}
}
