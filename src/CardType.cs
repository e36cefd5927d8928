/// <summary>
/// Values of MstCardInfo.mci_card_type_id that are named in code.
/// </summary>
public enum CardType
{
	/// <summary>
	/// スキル素材: raises the skill level when fed in a limit break, and must share the base
	/// card's attribute.
	/// </summary>
	SUPPORT = 4,
}
