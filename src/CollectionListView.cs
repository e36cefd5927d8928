/*
 * Builds one cell for every MstCardCollection master row under a scroll view and keeps the cells
 * ordered by a chosen comparison. SortBy holds the comparisons; each one compares a single value
 * and falls back to the collection id on ties. Sort remembers the comparison, and Reposition
 * re-sorts the list, renames the GameObjects in that order and asks the UIGrid to lay them out.
 * The view also reports the total cell count and the owned count for the scene's counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CollectionListView : MonoBehaviour {
	public static class SortBy{
		/// <summary>
		/// Ascending by accessor value with a fallback on ties, e.g. attribute 2 versus 5 gives -3,
		/// so x comes first.
		/// </summary>
		static int InfoSort(CollectionListCard x, CollectionListCard y, Func<CollectionListCard, int> accessor, Comparison<CollectionListCard> next){
			var val = accessor(x) - accessor(y);
			return val == 0 ? next(x, y) : val;
		}
		
		/// <summary>
		/// Descending version: rarity 5 versus 3 gives 3 - 5 = -2, so the higher rarity comes
		/// first; equal values fall to next, which here is always Id.
		/// </summary>
		static int InfoSortDesc(CollectionListCard x, CollectionListCard y, Func<CollectionListCard, int> accessor, Comparison<CollectionListCard> next){
			var val = accessor(y) - accessor(x);
			return val == 0 ? next(x, y) : val;
		}
		
		public static int Id(CollectionListCard x, CollectionListCard y){
			return (int)(x.CardCollection.mcc_id - y.CardCollection.mcc_id);
		}

		/// <summary>
		/// Rarity, unison, costs, stats and speed sort high to low; attribute, type and tribe sort
		/// low to high.
		/// </summary>
		public static int Rarity(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardInfo.mci_rarity;}, Id);
		}

		public static int Unison(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardStatus.mcs_max_unison;}, Id);
		}

		public static int Attribute(CollectionListCard x, CollectionListCard y){
			return InfoSort(x, y, info => {return (int)info.CardInfo.mci_attribute_id;}, Id);
		}

		public static int Type(CollectionListCard x, CollectionListCard y){
			return InfoSort(x, y, info => {return (int)info.CardInfo.mci_battle_type_id;}, Id);
		}

		public static int Tribe(CollectionListCard x, CollectionListCard y){
			// Remaps race to a display rank, assuming mci_race is 1 to 4: race 3 maps to order[2]
			// = 0 and sorts first, race 1 maps to 1 and comes next.
			int[] order = new int[]{1,3,0,2};
			return InfoSort(x, y, info => {return order[info.CardInfo.mci_race-1];}, Id);
		}

		public static int TeamCost(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardInfo.mci_teamcost;}, Id);
		}

		public static int BattleCost(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardInfo.mci_sortiecost_lv0;}, Id);
		}

		public static int HP(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardStatus.mcs_max_hitpoint;}, Id);
		}

		public static int Attack(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardStatus.mcs_max_attack;}, Id);
		}

		public static int Defense(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardStatus.mcs_max_defense;}, Id);
		}

		public static int Recover(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return (int)info.CardStatus.mcs_max_recover;}, Id);
		}

		public static int Speed(CollectionListCard x, CollectionListCard y){
			return InfoSortDesc(x, y, info => {return info.GetSpeed();}, Id);
		}

	}

	UIScrollView mView;
	UIGrid mGrid;
	
	List<KeyValuePair<CollectionListCard, GameObject>> cardNodeList;

	/// <summary>
	/// Calls applyData on each new node before storing it, because the card component must be
	/// initialised before the Id sort reads its CardCollection.
	/// </summary>
	public void Init(GameObject nodePrefab, Action<GameObject, Data.Gen.MstCardCollection> applyData){
		mView = GetComponentInChildren<UIScrollView>();
		mGrid = mView.GetComponent<UIGrid>();
		cardNodeList = new List<KeyValuePair<CollectionListCard, GameObject>>();
		foreach(var pair in MasterData.All<Data.Gen.MstCardCollection>()){
			var go = NGUITools.AddChild(mView.gameObject, nodePrefab);
			applyData(go, pair);
			cardNodeList.Add(new KeyValuePair<CollectionListCard, GameObject>(go.GetComponent<CollectionListCard>(), go));
		}
		Sort(SortBy.Id);
	}
	
	public int GetMaxt(){
		return cardNodeList.Count;
	}
	
	public int GetCollectionCount(){
		int res = 0;
		foreach(var pair in cardNodeList){
			var card = pair.Key;
			if(card.hasCard){
				res++;
			}
		}
		return res;
	}

	/// <summary>
	/// The comparison is kept so Reposition can sort again with the same order.
	/// </summary>
	public void Sort(Comparison<CollectionListCard> comparison){
		currentComparison = comparison;
		Reposition();
	}

	Comparison<CollectionListCard> currentComparison;

	public void Reposition() {
		// List.Sort is not stable, but every comparison ends with the id tie-break, so the result
		// does not change from one run to the next.
		cardNodeList.Sort((x, y) => currentComparison(x.Key, y.Key));
		foreach(var i in cardNodeList.Select((value, index)=>new{value, index})) {
			// The zero padding keeps name order equal to list order: index 12 becomes "Card 0012",
			// which comes after "Card 0002" as a string.
			i.value.Value.name = string.Format ("Card {0:0000}", i.index);
		}
		mGrid.Reposition();
	}
}
