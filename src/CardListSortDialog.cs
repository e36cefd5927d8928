/*
 * Sort dialog that applies a chosen sort to the scene's CardListView, found once and cached, then
 * reports the choice and hides itself.
 */
using UnityEngine;

public class CardListSortDialog:MonoBehaviour{
	CardListView mView;
	System.Action<CardListSortDialogButton.SortType> closeCallback;

	public CardListView GetView(){

		return mView ?? (mView = UnityEngine.Object.FindObjectOfType<CardListView>());
	}

	public void Open(System.Action<CardListSortDialogButton.SortType> callback){
		// The callback goes on the component of the opened dialog object.
		var dialog = CommonUI.OpenDialog(gameObject, null, true).GetComponent<CardListSortDialog>();
		dialog.closeCallback = callback;
	}

	public void OnTapSortButton( CardListSortDialogButton.SortType type){

		CardListView.SortType sortType = type.GetSortType();
		GetView().Sort(sortType);

		if(closeCallback != null){
			closeCallback(type);
		}

		// Cleared so the callback fires at most once per Open.
		closeCallback = null;

		gameObject.SetActive(false);
	}
}
