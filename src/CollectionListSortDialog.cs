/*
 * A sort picker dialog that applies the chosen comparison to the collection list, hides itself,
 * and reports the chosen sort type once to whoever opened it.
 */
using System;
using UnityEngine;

public class CollectionListSortDialog : MonoBehaviour{
	
	CollectionListView mView;
	Action<CollectionListSortDialogButton.SortType> closeCallback;
	
	public CollectionListView GetView(){
		if(mView == null){
			mView = FindObjectOfType<CollectionListView>();
		}
		return mView;
	}
	
	/// <summary>
	/// Stores the callback on the component returned by OpenDialog, so the later OnTapSortButton
	/// reads it from that object.
	/// </summary>
	public void Open(Action<CollectionListSortDialogButton.SortType> callback){
		var dlg = CommonUI.OpenDialog(gameObject, null, true).GetComponent<CollectionListSortDialog>();
		dlg.closeCallback = callback;
	}
	
	public void OnTapSortButton(CollectionListSortDialogButton.SortType type){
		var comparison = type.GetComparison();
		// When a type has no comparison, the tap is ignored and the dialog stays open.
		if(comparison == null){
			return;
		}
		GetView().Sort(comparison);
		gameObject.SetActive(false);
		if(closeCallback!=null){
			closeCallback(type);
		}
		// Cleared so each Open fires its callback at most once.
		closeCallback = null;
	}
}
