/*
 * Maps each sort option to its comparison and to its on-screen label. CollectionListSortDialog
 * uses GetComparison to reorder the list, and CollectionScene uses GetString for the sort button's
 * text.
 */
using System;

public static class CollectionListSortDialogSortTypeExtension {
	/// <summary>
	/// Every named SortType has a case here; only an int cast to an undefined value reaches
	/// default, and the dialog then ignores the tap.
	/// </summary>
	public static Comparison<CollectionListCard> GetComparison(this CollectionListSortDialogButton.SortType type){
		switch(type){
		case CollectionListSortDialogButton.SortType.ID:
			return CollectionListView.SortBy.Id;
		case CollectionListSortDialogButton.SortType.Rarity:
			return CollectionListView.SortBy.Rarity;
		case CollectionListSortDialogButton.SortType.Unison:
			return CollectionListView.SortBy.Unison;
		case CollectionListSortDialogButton.SortType.Attribute:
			return CollectionListView.SortBy.Attribute;
		case CollectionListSortDialogButton.SortType.Type:
			return CollectionListView.SortBy.Type;
		case CollectionListSortDialogButton.SortType.Tribe:
			return CollectionListView.SortBy.Tribe;
		case CollectionListSortDialogButton.SortType.TeamCost:
			return CollectionListView.SortBy.TeamCost;
		case CollectionListSortDialogButton.SortType.BattleCost:
			return CollectionListView.SortBy.BattleCost;
		case CollectionListSortDialogButton.SortType.HP:
			return CollectionListView.SortBy.HP;
		case CollectionListSortDialogButton.SortType.Attack:
			return CollectionListView.SortBy.Attack;
		case CollectionListSortDialogButton.SortType.Defense:
			return CollectionListView.SortBy.Defense;
		case CollectionListSortDialogButton.SortType.Recover:
			return CollectionListView.SortBy.Recover;
		case CollectionListSortDialogButton.SortType.Speed:
			return CollectionListView.SortBy.Speed;
		default:
			return null;
		
		}
	}

	/// <summary>
	/// Produces the text CollectionScene puts on the sort button after a choice is made; an
	/// undefined value gives an empty string.
	/// </summary>
	public static string GetString(this CollectionListSortDialogButton.SortType type) {
		switch (type) {
		case CollectionListSortDialogButton.SortType.ID:
			return "ＩＤ";
		case CollectionListSortDialogButton.SortType.Rarity:
			return "レアリティ";
		case CollectionListSortDialogButton.SortType.Unison:
			return "協調性";
		case CollectionListSortDialogButton.SortType.Attribute:
			return "属性";
		case CollectionListSortDialogButton.SortType.Type:
			return "タイプ";
		case CollectionListSortDialogButton.SortType.Tribe:
			return "種族";
		case CollectionListSortDialogButton.SortType.TeamCost:
			return "編成コスト";
		case CollectionListSortDialogButton.SortType.BattleCost:
			return "出撃コスト";
		case CollectionListSortDialogButton.SortType.HP:
			return "HP";
		case CollectionListSortDialogButton.SortType.Attack:
			return "攻撃力";
		case CollectionListSortDialogButton.SortType.Defense:
			return "防御力";
		case CollectionListSortDialogButton.SortType.Recover:
			return "回復力";
		case CollectionListSortDialogButton.SortType.Speed:
			return "素早さ";
		}
		return string.Empty;
	}
}
