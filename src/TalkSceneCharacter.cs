/*
 * Holds a talk character's texture plus the left and right anchor positions used for its placement
 * and animations.
 */
using UnityEngine;

public class TalkSceneCharacter : MonoBehaviour
{
	#region SerializeField
	public Transform LeftTransform;
	public Transform RightTranform;
	public UITexture Texture;
	#endregion
}
