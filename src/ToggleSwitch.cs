/*
 * Two-state switch. OnEnable shows the sprite and handle position for CurrentState without
 * animating. Each click flips the state, swaps the sprite, and plays the handle tween forward when
 * switching on and backward when switching off.
 */
using UnityEngine;

public class ToggleSwitch : MonoBehaviour {
	public UISprite ToggleTarget;
	public TweenPosition HandleTween;
	
	public string onSprite;
	public string offSprite;

	public bool CurrentState;

	void OnEnable()
	{
		if (CurrentState) 
		{
			ToggleTarget.spriteName = onSprite;
			HandleTween.value = HandleTween.to;
		} 
		else 
		{
			ToggleTarget.spriteName = offSprite;
			HandleTween.value = HandleTween.from;
		}
	}
	
	public void OnClick()
	{
		CurrentState = !CurrentState;
		
		ToggleTarget.spriteName = (CurrentState == false ? offSprite : onSprite);
		
		HandleTween.Play(CurrentState);
	}
}
