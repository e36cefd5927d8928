/*
 * Shows owned cards over CardCapacity as "count/capacity", refreshing on Awake and whenever the
 * card count changes; a capacity change alone does not refresh it.
 */
using UnityEngine;

public class CardListCapacity : MonoBehaviour {
	public UILabel Label;

	int cardCount;

	void Awake(){
		this.cardCount = PlayerData.Card.Count;
		UpdateLabel();
	}

	void Update(){
		if( this.cardCount != PlayerData.Card.Count ){
			this.cardCount = PlayerData.Card.Count;
			UpdateLabel();
		}
	}

	void UpdateLabel(){
		this.Label.text = string.Format("{0}/{1}", this.cardCount, PlayerData.Status.CardCapacity);
	}

}
