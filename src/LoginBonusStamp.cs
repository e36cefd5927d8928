/*
 * Renders one cell of a login-bonus sheet. Init first hides every optional child. It then shows
 * either an item image on its background or a card icon, depending on the bonus category, and sets
 * the day-number sprite. Cells before current get the stamp, and the cell at current gets the
 * newly-gained stamp.
 */
using UnityEngine;
using Data.Gen;
using Data;

public class LoginBonusStamp : MonoBehaviour {
	public Transform ItemBg;
	public UITexture Texture;
	public CharacterCardIcon CardIcon;
	public UISprite NumSprite;
	public Transform Stamp;
	public Transform StampGet;

	/// <summary>
	/// index is zero-based and current uses the same scale, so index 0 shows sprite
	/// loginbonus_number_1. A category outside the listed cases leaves both the texture and the
	/// card icon hidden, and only the number and stamps show. Images are read from assets, which
	/// should already hold them.
	/// </summary>
	public void Init(int index, int current, MypageSceneContext.BonusInfo bonusInfo, AssetLoader assets)
	{
		ItemBg.gameObject.SetActive(false);
		Texture.gameObject.SetActive(false);
		CardIcon.gameObject.SetActive(false);
		Stamp.gameObject.SetActive(false);
		StampGet.gameObject.SetActive(false);

		switch(bonusInfo.category)
		{
		case (int)LIMIT_SHOP_ITEM_TYPE.STONE:
		case (int)LIMIT_SHOP_ITEM_TYPE.MEDAL:
		case (int)LIMIT_SHOP_ITEM_TYPE.ITEM:
		case (int)LIMIT_SHOP_ITEM_TYPE.GOLD:
		case (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP:
			ItemBg.gameObject.SetActive(true);
			Texture.gameObject.SetActive(true);
			Texture.mainTexture = assets.Get(bonusInfo.GetImagePath()) as Texture;
			break;
		case (int)LIMIT_SHOP_ITEM_TYPE.CARD:
			CardIcon.gameObject.SetActive(true);
			CardIcon.SetCard(bonusInfo.cardInfo, assets.Get(bonusInfo.cardInfo.GetIconPath()) as Texture);
			break;
		}

		NumSprite.spriteName = string.Format("loginbonus_number_{0}", index + 1);

		if(index < current)
		{
			Stamp.gameObject.SetActive(true);
		}
		if(index == current)
		{
			StampGet.gameObject.SetActive(true);
		}

		gameObject.SetActive(true);
	}
}
