/// <summary>
/// Builds an item's icon path from its Id, e.g. "Item/item_icon_5".
/// </summary>
public static class MstItemExtension {
	public static string GetIconPath(this Data.Gen.MstItem item) {
		return string.Format("Item/item_icon_{0}", item.Id);
	}
}
