/*
 * Context for party band selection: it inherits the previous scene's assets and carries the party
 * being edited.
 */
using UnityEngine;
using Data.Player;

public class PartyBandSelectSceneContext : CharacterSceneContextBase
{
	public PartyBandSelectSceneContext(CharacterSceneContextBase prev)
	{
		InheritAssetsFrom(prev);
	}

	public Party party { get; set; }
}
