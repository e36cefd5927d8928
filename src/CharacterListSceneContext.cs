/*
 * Builds the character list context by taking over the assets already loaded by the previous
 * character scene context.
 */
using UnityEngine; 
using Data;


public class CharacterListSceneContext : CharacterSceneContextBase
{
	public CharacterListSceneContext(CharacterSceneContextBase prev)
	{
		InheritAssetsFrom(prev);
	}
}
