/*
 * Context for returning to the growth selection scene, carrying over the assets already loaded.
 */
using UnityEngine;

using Data;
using Data.Gen;
using Data.Player;

public class CharacterGrowSelectSceneContext
    : CharacterSceneContextBase
{
    public CharacterGrowSelectSceneContext(CharacterSceneContextBase prev)
    {
        InheritAssetsFrom(prev);
    }
}
