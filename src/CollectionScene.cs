/*
 * Scene behind the card collection screen. It needs SetContext before Init, because every cell's
 * Init reads the owned list and the asset loader from Context. Init fills the list and the
 * owned/total counter; the sort button opens the sort dialog, and its callback relabels the
 * button. Dispose releases the assets loaded by the context.
 */
using UnityEngine;
using System.Collections;

public class CollectionScene : MonoBehaviour, IScene<CollectionSceneContext> {
	[SerializeField] CollectionListView listView;
	[SerializeField] GameObject CardPrefab;
	[SerializeField] UILabel SortButtonLabel;
	[SerializeField] CollectionListSortDialog SortDialog;
	[SerializeField] UILabel countLabel;

	CollectionSceneContext mContext;

	public CollectionSceneContext Context { get { return mContext; } }
	public void SetContext(CollectionSceneContext context){
		mContext = context;
	}

	public IEnumerator Init() {
		listView.Init(CardPrefab, (node, master)=>{
			node.GetComponent<CollectionListCard>().Init(this, master);
		});
		// Shown as owned over total, e.g. "12/150", where the total counts every master collection
		// row.
		countLabel.text = listView.GetCollectionCount () + "/" + listView.GetMaxt ();


		CommonUI.BackButton.AddCallback(OnTapBack, true);

		yield break;
	}

	public IEnumerator Unload() {
		yield break;
	}

	public IEnumerator Dispose() {
		mContext.assets.Dispose();
		yield break;
	}

	public void OnTapBack() {
		SoundManager.Play(SoundID.SE_0003, false, 2);
		GoBack ();
	}

	public void GoBack(){
		SceneManager.ChangeScene("RecordMenuScene");
	}

	public void OnTapCard(CollectionListCard card){
		SoundManager.Play(SoundID.SE_0006, false, 2);
		CollectionDetailScene.Open(card);
	}

	public void OnTapSortButton() {

		SoundManager.Play(SoundID.SE_0002, false, 2);

		// The dialog has already re-sorted the list by the time this runs, so this callback only
		// plays the sound and updates the label.
		SortDialog.Open(type=>{
			SoundManager.Play(SoundID.SE_0002, false, 2);

			var typeString = type.GetString();
			SortButtonLabel.text = typeString;
		});
	}

	GameObject IScene.gameObject { get { return this.gameObject; } }
}
