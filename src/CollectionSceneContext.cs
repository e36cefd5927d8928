/*
 * Loads the data the collection scene needs before it starts: it waits for the card collection API
 * call, keeps the response, and queues icon loads for the owned cards.
 */
using System.Collections;
using System.Linq;
using Data;
using Data.Gen;
using WebAPI;
using WebAPI.Gen;

public class CollectionSceneContext : ISceneContext {
	public GetCardCollectionList.GetCardCollectionListResponse getCardCollectionListResponse;
	public IEnumerator PreLoad(){
		var getCardCollectionList = new GetCardCollectionList();
		getCardCollectionList.Call();
		// Polls once per frame until the call finishes; an error is rethrown, which ends PreLoad.
		while(!getCardCollectionList.isDone){
			yield return null;
		}
		if(getCardCollectionList.error != null){
			throw getCardCollectionList.error;
		}
		getCardCollectionListResponse = getCardCollectionList.result;

		assets = new AssetLoader();
		// Assumes each owned card_id has an MstCardInfo row, because GetIconPath is called on the
		// result without a check.
		assets.Add(getCardCollectionListResponse.collection_list.Select(c=>{
			return MasterData.Get<MstCardInfo>(c.Value.card_id.ToString()).GetIconPath();
		}).ToArray());
		assets.Load();
	}

	public AssetLoader assets { get;set; }
}
