/// <summary>
/// Maps each dialog button SortType to the CardListView.SortType of the same name, one case per
/// member. Any value outside the thirteen named members, such as a cast integer, falls back to
/// Rarity. A member added to the button enum without a case here would therefore sort by Rarity.
/// </summary>
public static class CardListSortDialogSortTypeExtension
{
	public static CardListView.SortType GetSortType( this CardListSortDialogButton.SortType type){

		switch(type){
			case CardListSortDialogButton.SortType.ID:
				return CardListView.SortType.ID;
			case CardListSortDialogButton.SortType.Rarity:
				return CardListView.SortType.Rarity;
			case CardListSortDialogButton.SortType.Level:
				return CardListView.SortType.Level;
			case CardListSortDialogButton.SortType.Attribute:
				return CardListView.SortType.Attribute;
			case CardListSortDialogButton.SortType.Tribe:
				return CardListView.SortType.Tribe;
			case CardListSortDialogButton.SortType.TeamCost:
				return CardListView.SortType.TeamCost;
			case CardListSortDialogButton.SortType.BattleCost:
				return CardListView.SortType.BattleCost;
			case CardListSortDialogButton.SortType.HP:
				return CardListView.SortType.HP;
			case CardListSortDialogButton.SortType.Attack:
				return CardListView.SortType.Attack;
			case CardListSortDialogButton.SortType.Defense:
				return CardListView.SortType.Defense;
			case CardListSortDialogButton.SortType.Recover:
				return CardListView.SortType.Recover;
			case CardListSortDialogButton.SortType.Unison:
				return CardListView.SortType.Unison;
			case CardListSortDialogButton.SortType.Speed:
				return CardListView.SortType.Speed;
			default:
				return CardListView.SortType.Rarity;
		}
	}
}
