/*
 * Shows the player's owned cards as a sortable, scrollable grid of nodes and keeps that grid in
 * step with the card collection. Init builds one node per card through a caller-supplied callback,
 * restores the saved sort type, and starts a per-frame check of the card count. When the count
 * changes, nodes for vanished cards are destroyed and nodes for new cards are created. Sort,
 * SetPriorityCards and that check all end in Reposition, which orders the list, renames the nodes
 * in that order and relays out the grid. The nested SortBy class holds one comparison per
 * SortType.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using System;

public class CardListView : MonoBehaviour {
	public enum SortType {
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
		Speed
	}

	private UIScrollView mView;
	private UIGrid mGrid;

	public SortType CurrentSortType { get; private set; }
	/// <summary>
	/// cardList holds the display order, and nodeTable maps each card to its node. Every add or
	/// remove touches both, so each card in cardList always has an entry in nodeTable.
	/// </summary>
	private List<Data.Player.Card> cardList;
	private Dictionary<Data.Player.Card, GameObject> nodeTable;

	void OnDestroy() 
	{
		if( cardListSubscribing != null ) cardListSubscribing.Dispose();	
	}



	/// <summary>
	/// Created in Init and disposed in OnDestroy, which stops the per-frame count polling together
	/// with this component.
	/// </summary>
	private IDisposable cardListSubscribing;

	/// <summary>
	/// Init must run before Sort, SetPriorityCards or Reposition, because those use the grid, list
	/// and table set up here. applyData fills a freshly created node from its card.
	/// </summary>
	public void Init(GameObject nodePrefab, System.Action<GameObject, Data.Player.Card> applyData) 
	{
		mView = GetComponentInChildren<UIScrollView>();
		mGrid = mView.GetComponent<UIGrid>();

		cardList = new List<Data.Player.Card>();
		nodeTable = new Dictionary<Data.Player.Card, GameObject>();
		foreach( var card in PlayerData.Card.Values )
		{
			var node = NGUITools.AddChild(mView.gameObject, nodePrefab);
			applyData(node, card);
			cardList.Add(card);
			nodeTable[card] = node;
		}

		// Restores the saved sort type. Sort also saves it back and calls Reposition, so the first
		// layout happens here.
		Sort(PlayerOption.Load().CardListSortType);


		// Runs one frame later, after the grid has laid out the new nodes, so the scroll view
		// updates against the final layout.
		Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_ => {
			mView.UpdatePosition();
		});

		// DistinctUntilChanged lets the first count through, so the diff below runs once on the
		// first frame even with no change. After that it runs only on frames where the count
		// differs from the last value seen.
		cardListSubscribing =
			Observable.EveryUpdate()
				.Select(_ => PlayerData.Card.Count)
					.DistinctUntilChanged()
					.Subscribe(_ =>
					{
						var remainingCards = new List<Data.Player.Card>(PlayerData.Card.Values);
						var cardsRemoved = new List<Data.Player.Card>();
						// This loop sorts cards into two groups. Each card still owned is struck
						// off remainingCards, and each card no longer owned goes to cardsRemoved.
						// For example, with cardList {A,B} and owned {B,C}, A is removed and C
						// remains as the only new card.
						foreach( var card in cardList ) {
							if( remainingCards.Contains(card) ) {
								remainingCards.Remove(card);
							}
							else {
								cardsRemoved.Add(card);
							}
						}
						foreach( var card in cardsRemoved ) {
							var node = nodeTable[card];
							// Destroy takes effect only at the end of the frame, so the node is
							// deactivated first to take it off screen at once.
							node.SetActive(false);
							GameObject.Destroy(node);
							cardList.Remove(card);
							nodeTable.Remove(card);
						}
						foreach( var card in remainingCards ) {
							var node = NGUITools.AddChild(mView.gameObject, nodePrefab);
							applyData(node, card);
							cardList.Add(card);
							nodeTable[card] = node;
						}
						Reposition();
					});
	}

	private HashSet<Data.Player.Card> mPriorityCards;
	public void SetPriorityCards(IEnumerable<Data.Player.Card> priorityCards)
	{
		// The cards are copied into a set, which gives fast membership tests in the Reposition
		// comparison. Passing an empty sequence removes the priority from every card.
		mPriorityCards = new HashSet<Data.Player.Card>(priorityCards);
		Reposition();
	}

	/// <summary>
	/// ソートを切り替えます。
	/// </summary>
	public void Sort(SortType sortType) {
		// The choice is persisted through PlayerOption, so the next Init opens with the same sort.
		var option = PlayerOption.Load();
		option.CardListSortType = sortType;
		option.Save();

		CurrentSortType = sortType;
		Reposition();
	}
	/// <summary>
	/// Any value not listed falls back to rarity order.
	/// </summary>
	private Comparison<Data.Player.Card> GetComparison(SortType sortType) {
		switch( sortType ) {
		case SortType.ID:
			return SortBy.ID;
		case SortType.Rarity:
			return SortBy.Rarity;
		case SortType.Level:
			return SortBy.Level;
		case SortType.Attribute:
			return SortBy.Attribute;
		case SortType.Tribe:
			return SortBy.Tribe;
		case SortType.TeamCost:
			return SortBy.TeamCost;
		case SortType.BattleCost:
			return SortBy.BattleCost;
		case SortType.HP:
			return SortBy.HP;
		case SortType.Attack:
			return SortBy.Attack;
		case SortType.Defense:
			return SortBy.Defense;
		case SortType.Recover:
			return SortBy.Recover;
		case SortType.Unison:
			return SortBy.Unison;
		case SortType.Speed:
			return SortBy.Speed;
		default:
			return SortBy.Rarity;
		}
	}

	/// <summary>
	/// Returns the display label for the current sort, or an empty string for an unlisted value.
	/// </summary>
	public string GetSortName() {
		switch( CurrentSortType ) {
		case SortType.ID:
			return "入手順";
		case SortType.Rarity:
			return "レアリティ";
		case SortType.Level:
			return "レベル";
		case SortType.Attribute:
			return "属性";
		case SortType.Tribe:
			return "種族";
		case SortType.TeamCost:
			return "編成コスト";
		case SortType.BattleCost:
			return "出撃コスト";
		case SortType.HP:
			return "HP";
		case SortType.Attack:
			return "攻撃力";
		case SortType.Defense:
			return "防御力";
		case SortType.Recover:
			return "回復力";
		case SortType.Unison:
			return "協調性";
		case SortType.Speed:
			return "素早さ";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Sorts with the current comparison and renames each node to its new position. It then relays
	/// out the grid and, one frame later, clamps the scroll position vertically.
	/// </summary>
	public void Reposition() {
		var comparison = GetComparison(CurrentSortType);
		if( mPriorityCards == null ) {
			cardList.Sort(comparison);
		}
		else {
			// Cards in the priority set come before all others, and the chosen comparison orders
			// cards within each group. For example, if x is a priority card and y is not, xx=1 and
			// yy=0, so the result is -1 and x goes first.
			cardList.Sort((x, y) => {
				var xx = (mPriorityCards.Contains(x)) ? 1 : 0;
				var yy = (mPriorityCards.Contains(y)) ? 1 : 0;
				if( xx != yy ) {
					return yy - xx;
				}
				return comparison(x, y);
			});
		}

		foreach( var pair in cardList.Select((card, index) => new { card, index }) ) {
			var node = nodeTable[pair.card];
			// The zero-padded index makes name order match list order. For example, index 7 gives
			// "Card 0007", and "Card 0010" still sorts after "Card 0009" as a string, so a grid
			// that orders children by name follows the sort.
			node.name = string.Format("Card {0:0000}", pair.index);
		}

		mGrid.Reposition();
		
		Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_ => {
			// Only the vertical push is enabled. The grid's height may have changed, so this keeps
			// the view within the content vertically.
			mView.RestrictWithinBounds(force: false, pushX: false, pushY: true);
		});
	}

	/// <summary>
	/// Each comparison orders by its own key first, then breaks ties by rarity descending, then
	/// mci_id ascending, then card Id ascending. Level and ID use a shortened chain.
	/// </summary>
	private static class SortBy {
		public static int Rarity(Data.Player.Card x, Data.Player.Card y) {
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			// y minus x puts higher values first. For example, rarity 4 against rarity 2 gives
			// 2-4=-2, so the rarity-4 card goes first.
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( y.Level != x.Level ) return y.Level - x.Level;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Level(Data.Player.Card x, Data.Player.Card y) {
			if( y.Level != x.Level ) return y.Level - x.Level;
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Attribute(Data.Player.Card x, Data.Player.Card y) {
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( xe.mci_attribute_id != ye.mci_attribute_id ) return (int)xe.mci_attribute_id - (int)ye.mci_attribute_id;
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Tribe(Data.Player.Card x, Data.Player.Card y) {
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			// Races are ordered by their position in this list. IndexOf gives -1 for a race not in
			// the list, so such cards go before every listed race.
			var TribeOrder = new List<int>(new[] { 3, 1, 4, 2 });
			var tribeDiff = TribeOrder.IndexOf((int)xe.mci_race) - TribeOrder.IndexOf((int)ye.mci_race);
			if( tribeDiff != 0 ) return tribeDiff;
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int ID(Data.Player.Card x, Data.Player.Card y) {
			// Orders by card Id ascending only.
			return x.Id - y.Id;
		}
		public static int TeamCost(Data.Player.Card x, Data.Player.Card y) {
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_teamcost != xe.mci_teamcost ) return (int)ye.mci_teamcost - (int)xe.mci_teamcost;
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int BattleCost(Data.Player.Card x, Data.Player.Card y) {
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_sortiecost_lv0 != xe.mci_sortiecost_lv0 ) return (int)ye.mci_sortiecost_lv0 - (int)xe.mci_sortiecost_lv0;
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int HP(Data.Player.Card x, Data.Player.Card y) {
			// The difference is cast to int, and its sign gives the descending order.
			if( y.GetHitpoint() != x.GetHitpoint() ) return (int)(y.GetHitpoint() - x.GetHitpoint());
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Attack(Data.Player.Card x, Data.Player.Card y) {
			if( y.GetAttack() != x.GetAttack() ) return (int)(y.GetAttack() - x.GetAttack());
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Defense(Data.Player.Card x, Data.Player.Card y) {
			if( y.GetDefense() != x.GetDefense() ) return (int)(y.GetDefense() - x.GetDefense());
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Recover(Data.Player.Card x, Data.Player.Card y) {
			if( y.GetRecover() != x.GetRecover() ) return (int)(y.GetRecover() - x.GetRecover());
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Unison(Data.Player.Card x, Data.Player.Card y) {
			if( y.GetUnison() != x.GetUnison() ) return (int)(y.GetUnison() - x.GetUnison());
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
		public static int Speed(Data.Player.Card x, Data.Player.Card y) {
			if( y.GetSpeed() != x.GetSpeed() ) return y.GetSpeed() - x.GetSpeed();
			var xe = x.GetInfo();
			var ye = y.GetInfo();
			if( ye.mci_rarity != xe.mci_rarity ) return (int)ye.mci_rarity - (int)xe.mci_rarity;
			if( xe.mci_id != ye.mci_id ) return (int)xe.mci_id - (int)ye.mci_id;
			return x.Id - y.Id;
		}
	}
}
