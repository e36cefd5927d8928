/*
 * Fills the main-character status panel from a player card. A null card hides the panel. Otherwise
 * rarity and attribute ids are mapped to sprite names, the six best-position markers are toggled,
 * and the alias, name and level text are set.
 */
using UnityEngine;

public class MypageStatusView : MonoBehaviour
{
	public UISprite Rarity;
	public UISprite Attribute;
	public UISprite TypeFront1;
    public UISprite TypeFront2;
    public UISprite TypeSide1;
    public UISprite TypeSide2;
    public UISprite TypeBehind1;
    public UISprite TypeBehind2;
    public UILabel Alias;
    public UILabel Name;
    public UILabel LevelCaption;
    public UILabel Level;
    
    public void SetCard(Data.Player.Card card)
    {
		if (card == null)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);

		var mci = card.GetInfo();
		
		string rarityStr;
		// Rarities 1 to 4 give n, r, sr and ssr, and for sr and ssr a card type id of 2 takes the
		// _bouei sprite variant; any other rarity leaves the suffix empty, so the bare prefix
		// becomes the sprite name.
		if (mci.mci_rarity == 1)
			rarityStr = "n";
		else if (mci.mci_rarity == 2)
			rarityStr = "r";
		else if (mci.mci_rarity == 3)
			rarityStr = mci.mci_card_type_id != 2 ? "sr" : "sr_bouei"; // 防衛タイプは防衛付きアイコンを使用
		else if (mci.mci_rarity == 4)
			rarityStr = mci.mci_card_type_id != 2 ? "ssr" : "ssr_bouei";
		else
			rarityStr = string.Empty;

		Rarity.spriteName = string.Format("mainchara_status_rarity_{0}", rarityStr);
		
		string attrStr;
		// Attribute ids 1 to 5 each pick one suffix; any other id gives the bare prefix.
		if (mci.mci_attribute_id == 1)
			attrStr = "hi";
		else if (mci.mci_attribute_id == 2)
			attrStr = "mizu";
		else if (mci.mci_attribute_id == 3)
			attrStr = "ki";
		else if (mci.mci_attribute_id == 4)
			attrStr = "hikari";
		else if (mci.mci_attribute_id == 5)
			attrStr = "yami";
		else
			attrStr = string.Empty;

		Attribute.spriteName = string.Format("mainchara_status_ic_{0}", attrStr);

		// Each marker is shown only when its flag equals 1.
		TypeFront1.gameObject.SetActive(mci.mci_best_place_flont1 == 1);
		TypeFront2.gameObject.SetActive(mci.mci_best_place_flont2 == 1);
		TypeSide1.gameObject.SetActive(mci.mci_best_place_side1 == 1);
		TypeSide2.gameObject.SetActive(mci.mci_best_place_side2 == 1);
		TypeBehind1.gameObject.SetActive(mci.mci_best_place_behind1 == 1);
		TypeBehind2.gameObject.SetActive(mci.mci_best_place_behind2 == 1);

		Alias.text = mci.mci_alias;
		Name.text = mci.mci_name;

		// レベル表示
		if (card.Level == card.GetMaster().mcs_limitlevel)
		{
			// 限界突破レベルに達している
			LevelCaption.color = Color.red;
			// The limit-level check comes first, so a card at its limit level shows red MAX even
			// when that level also reaches MaxLevel. For example, with MaxLevel 50 and limit 70,
			// level 40 is white, 50 to 69 is yellow and 70 is MAX.
			Level.text = "[ff0000]MAX[-]";
		}
		else if (card.Level < card.MaxLevel)
		{ 	// 最大レベルに達していない
			LevelCaption.color = Color.white;
			Level.text = card.Level.ToString();
		}
		else
		{   // 最大レベルに達している
			LevelCaption.color = new Color32(255, 255, 0, 255);
			Level.text = "[ffff00]" + card.Level.ToString() + "[-]";
		}
	}
}
