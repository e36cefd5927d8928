/*
 * Holds the base card and the feed list for feed selection, with the previous scene context's
 * assets taken over.
 */
using UnityEngine;
using System.Collections.Generic;

public class LimitBreakSelectFeedSceneContext : CharacterSceneContextBase {

	public LimitBreakSelectFeedSceneContext (CharacterSceneContextBase prev)
	{
		if (this.feedCards == null)
			this.feedCards = new List <Data.Player.Card>();

		InheritAssetsFrom (prev);
	}

	public Data.Player.Card baseCard { get; set; }

	public List <Data.Player.Card> feedCards { get; set; }
}
