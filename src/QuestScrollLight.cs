/*
 * Turns the required sprite on or off; the sprite is fetched in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UIBasicSprite))]
public class QuestScrollLight : MonoBehaviour
{
	public void OnLightOn(){
		mBasicSprite.enabled = true;
	}

	public void OnLightOff(){
		mBasicSprite.enabled = false;
	}

	void Awake ()
	{	
		mBasicSprite = GetComponent<UIBasicSprite> ();
	}
	
	private UIBasicSprite mBasicSprite;
}
