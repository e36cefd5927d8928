/*
 * Carries the material list to base selection; it starts empty until a caller sets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class LimitBreakSelectBaseSceneContext : CharacterSceneContextBase
{
	public List<Data.Player.Card> feedCards { get; set; }

    public LimitBreakSelectBaseSceneContext(CharacterSceneContextBase prev)
    {
        if (feedCards == null) feedCards = new List<Data.Player.Card>();
        this.InheritAssetsFrom(prev);
    }
}
