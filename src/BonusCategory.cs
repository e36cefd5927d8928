/// <summary>
/// Categories of the title bonus as MypageScene picks its picture. The values are those of
/// LIMIT_SHOP_ITEM_TYPE, since both read the same category field; they are constants so that a
/// switch on the int can use them.
/// </summary>
public static class BonusCategory
{
	public const int Gem = (int)LIMIT_SHOP_ITEM_TYPE.STONE;
	/// <summary>Shown with the stamina heart picture.</summary>
	public const int HeartItem = (int)LIMIT_SHOP_ITEM_TYPE.MEDAL;
	public const int CharaCard = (int)LIMIT_SHOP_ITEM_TYPE.CARD;
	public const int Special = (int)LIMIT_SHOP_ITEM_TYPE.ITEM;
	public const int Coin = (int)LIMIT_SHOP_ITEM_TYPE.GOLD;
	public const int CharaExp = (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP;
}
