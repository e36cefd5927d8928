/*
 * A button inside the sort dialog; its inspector-set sort type is passed to the nearest parent
 * dialog when it is tapped.
 */
using UnityEngine;

public class CollectionListSortDialogButton : MonoBehaviour{

	public enum SortType{
		ID,
		Rarity,
		Unison,
		Attribute,
		Type,
		Tribe,
		TeamCost,
		BattleCost,
		HP,
		Attack,
		Defense,
		Recover,
		Speed
	}
	
	public SortType type;
	
	CollectionListSortDialog mDialog;
	
	/// <summary>
	/// Found lazily in the parents and then cached.
	/// </summary>
	public CollectionListSortDialog GetDialog(){
		if(mDialog == null){
			mDialog = GetComponentInParent<CollectionListSortDialog>();
		}
		return mDialog;
	}
	
	public void OnTap(){
		GetDialog().OnTapSortButton(type);
	}
}
