/*
 * Each button holds a SortType and, on tap, passes it to the CardListSortDialog found among its
 * parents, cached after the first lookup.
 */
using UnityEngine;

public class CardListSortDialogButton:MonoBehaviour{
	public SortType type;
	CardListSortDialog mDialog;

	public CardListSortDialog GetDialog(){

		return mDialog ?? (mDialog = GetComponentInParent<CardListSortDialog>());
	}

	public void OnTap(){
		GetDialog().OnTapSortButton(type);
	}

	public enum SortType{
		ID,
		Rarity,
		Level,
		Attribute,
		Tribe,
		TeamCost,
		BattleCost,
		HP,
		Attack,
		Defense,
		Recover,
		Unison,
		Speed,
	}

}
