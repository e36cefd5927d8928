/*
 * A collection grid cell that looks up a card's master rows, decides whether the player owns it,
 * and shows either the card icon or a question mark. CollectionScene calls Init with one
 * MstCardCollection row; the scene's context supplies the owned list and the asset loader for the
 * icon texture. CollectionListView's sort methods then read CardInfo, CardStatus and GetSpeed from
 * every cell, and a tap is forwarded to the scene only for owned cards.
 */
using UnityEngine;
using UniRx;

public class CollectionListCard : MonoBehaviour{
	[SerializeField]
	CharacterCardIcon icon;
	[SerializeField]
	UILabel collectionId;
	[SerializeField]
	UISprite qMark;
	
	CollectionScene mScene;

	Data.Gen.MstCardInfo mCardInfo;
	Data.Gen.MstCardCollection mCardCollection;
	Data.Gen.MstCardStatus mCardStatus;
	
	public int SkillLevel;

	public bool hasCard;

	int speed;

	public Data.Gen.MstCardInfo CardInfo { get {return mCardInfo;} }
	public Data.Gen.MstCardCollection CardCollection { get {return mCardCollection;} }
	public Data.Gen.MstCardStatus CardStatus { get {return mCardStatus;} }
	

	public void Init(CollectionScene scene, Data.Gen.MstCardCollection master){
		mScene = scene;
		mCardCollection = master;
		// Info and status are both looked up by mcc_cid, while ownership below is checked by
		// mcc_id.
		mCardInfo = MasterData.Get<Data.Gen.MstCardInfo>(master.mcc_cid.ToString());
		mCardStatus = MasterData.Get<Data.Gen.MstCardStatus>(master.mcc_cid.ToString());
		collectionId.text = string.Format("{0:0000}", mCardCollection.mcc_id);
		var cardId = mCardCollection.mcc_id.ToString();
		// Owned means the card info exists and the owned list has a key equal to mcc_id as a
		// string; SkillLevel stays 0 otherwise.
		hasCard = (mCardInfo != null && scene.Context.getCardCollectionListResponse.collection_list.ContainsKey(cardId));
		icon.gameObject.SetActive(hasCard);
		qMark.gameObject.SetActive(!hasCard);
		if(hasCard){
			SkillLevel = scene.Context.getCardCollectionListResponse.collection_list[cardId].opened_ss_level;
			
			// Shows the card at once with no texture; the subscription below swaps in the icon
			// when the async load finishes.
			icon.SetCard(mCardInfo, null);
			scene.Context.assets
				.GetAsync(mCardInfo.GetIconPath())
				.Subscribe(x=>{
						// Checked because the load can finish after the cell was hidden or
						// destroyed.
						if(icon != null && icon.gameObject.activeInHierarchy){
							icon.SetCard(mCardInfo, x as Texture);
						}
				});
		}
		// Speed is cached for every cell, owned or not, so the Speed sort never has to work it out
		// again.
		SetSpeed();
	}

	public void OnClick() {
		if (!hasCard) {
			return;
		}
		mScene.OnTapCard(this);
	}

	public Data.Gen.MstCardInfo GetInfo(){
		return CardInfo;
	}

	public Data.Gen.MstSpecialSkill GetSkillInfo(){
		return GetSkillInfo(SkillLevel);
	}

	/// <summary>
	/// Levels 1 to 4 pick the matching special-skill id; any other level, including the default
	/// SkillLevel 0, returns null.
	/// </summary>
	public Data.Gen.MstSpecialSkill GetSkillInfo(int level){
		var card = CardInfo;
		if(level == 1){
			var id = card.mci_specialskill1_id;
			return MasterData.Get<Data.Gen.MstSpecialSkill>(id.ToString());
		}
		else if(level == 2){
			return MasterData.Get<Data.Gen.MstSpecialSkill>(card.mci_specialskill2_id.ToString());
		}
		else if(level == 3){
			return MasterData.Get<Data.Gen.MstSpecialSkill>(card.mci_specialskill3_id.ToString());
		}
		else if(level == 4){
			return MasterData.Get<Data.Gen.MstSpecialSkill>(card.mci_specialskill4_id.ToString());
		}
		else{
			return null;
		}
	}

	public int GetSpeed(){
		return speed;
	}

	void SetSpeed(){
		// Speed comes from a temporary player card that only has its CardId set, so it reflects
		// the base card and nothing the player owns.
		var p_card = new Data.Player.Card();
		p_card.CardId = mCardCollection.mcc_cid.ToString();
		speed = p_card.GetSpeed();
	}
}
