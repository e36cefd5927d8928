/// <summary>
/// Kind of thing a bonus or a present grants, as the server sends it in its category fields.
/// PresentBoxScene, PresentBoxIcon and PresentBoxReceivedDialog use the same numbers as plain ints.
/// </summary>
public enum LIMIT_SHOP_ITEM_TYPE
{
	STONE = 1,
	MEDAL = 2,
	CARD = 3,
	ITEM = 4,
	GOLD = 5,
	PARTY_EXP = 6,
}
