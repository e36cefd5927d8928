using System;
using Data.Player;
using UnityEngine;

/// <summary>
/// Icon of one owned card in the card lists and the party slots. Init shows the card with every
/// marker off and then calls onUpdate, which turns on the markers the screen wants; NotifyUpdate
/// does the same again after the card or the screen's state has changed. A null card is an empty
/// slot. A tap (OnClick) and a long press (the UILongPress on the same object) pass the card, null
/// for an empty slot, to the actions given to SetEvents.
/// </summary>
public class PlayerCardIcon : MonoBehaviour
{
	public CharacterCardIcon CardIcon;
	public UILabel LevelLabel;

	public UISprite PartyIcon;
	public UISprite PvpPartyIcon;
	public UISprite LockIcon;
	public UISprite NewIcon;

	/// <summary>Darkens a card that cannot be chosen.</summary>
	public GameObject BlackCover;
	/// <summary>State mark over the card, e.g. "leader_icon" or "check1_icon".</summary>
	public UISprite Overlay;

	private Card mCard;
	private Texture mTexture;
	private Action<PlayerCardIcon, Card> mOnUpdate;
	private Action<Card> mOnTap;
	private Action<Card> mOnLongPress;

	void Awake()
	{
		// Awake also runs on every copy of a prefab, so each copy's long press calls its own icon.
		var longPress = gameObject.AddMissingComponent<UILongPress>();
		EventDelegate.Set(longPress.onLongPress, OnLongPress);
	}

	public void Init(Card card, Texture icon, Action<PlayerCardIcon, Card> onUpdate = null)
	{
		mCard = card;
		mTexture = icon;
		mOnUpdate = onUpdate;
		NotifyUpdate();
	}

	public void SetEvents(Action<Card> onTap, Action<Card> onLongPress = null)
	{
		mOnTap = onTap;
		mOnLongPress = onLongPress;
	}

	/// <summary>
	/// Shows the card as it is now, every marker off, then calls the onUpdate given to Init.
	/// </summary>
	public void NotifyUpdate()
	{
		PartyIcon.gameObject.SetActive(false);
		PvpPartyIcon.gameObject.SetActive(false);
		LockIcon.gameObject.SetActive(false);
		NewIcon.gameObject.SetActive(false);
		SetBlackCover(false);
		Overlay.gameObject.SetActive(false);

		CardIcon.gameObject.SetActive(mCard != null);
		LevelLabel.gameObject.SetActive(mCard != null);
		if (mCard != null)
		{
			CardIcon.SetCard(mCard.GetInfo(), mTexture);

			// Below the level cap the level is white; at a cap that a limit break can still raise
			// it is yellow, and at the last cap it reads MAX in red.
			if (mCard.Level < mCard.MaxLevel)
			{
				LevelLabel.text = string.Format("Lv.{0}", mCard.Level);
			}
			else if (mCard.Level < mCard.GetMaster().mcs_limitlevel)
			{
				LevelLabel.text = string.Format("[ffff00]Lv.{0}[-]", mCard.Level);
			}
			else
			{
				LevelLabel.text = "[ff0000]Lv.MAX[-]";
			}
		}

		if (mOnUpdate != null)
		{
			mOnUpdate(this, mCard);
		}
	}

	public void SetBlackCover(bool enable)
	{
		BlackCover.SetActive(enable);
	}

	public void SetOverlay(string spriteName)
	{
		Overlay.spriteName = spriteName;
		Overlay.gameObject.SetActive(true);
	}

	public void OnClick()
	{
		if (mOnTap != null)
		{
			mOnTap(mCard);
		}
	}

	void OnLongPress()
	{
		if (mOnLongPress != null)
		{
			mOnLongPress(mCard);
		}
	}
}
