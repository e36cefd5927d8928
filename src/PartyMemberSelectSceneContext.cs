/*
 * Carries the party and the slot index being edited into a member selection scene, reusing the
 * previous scene's assets.
 */
using Data.Gen;
using Data.Player;
using UniLinq;
using UnityEngine;

public class PartyMemberSelectSceneContext : CharacterSceneContextBase
{
    public PartyMemberSelectSceneContext(CharacterSceneContextBase prev)
    {
        InheritAssetsFrom(prev);
    }

    public Party party { get; set; }

    public int index { get; set; }
}
