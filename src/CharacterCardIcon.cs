/*
 * Fills a card thumbnail from card master info: it sets the icon texture, builds sprite names from
 * the attribute and rarity IDs, and shows or hides six placement markers. An ID outside the mapped
 * values gives an empty part in the sprite name.
 */
using UnityEngine;
using Data.Gen;

public class CharacterCardIcon : MonoBehaviour
{
    public UISprite Background;
    public UITexture Icon;
    public UISprite Frame;
    public UISprite Rarity;
    public UISprite Type;

    public UISprite TypeFront1;
    public UISprite TypeFront2;
    public UISprite TypeSide1;
    public UISprite TypeSide2;
    public UISprite TypeBehind1;
    public UISprite TypeBehind2;

    public void SetCard(MstCardInfo info, Texture iconTexture)
    {
        Icon.mainTexture = iconTexture;

        var attribute = info.mci_attribute_id == 1 ? "hi" :
            info.mci_attribute_id == 2 ? "mizu" :
            info.mci_attribute_id == 3 ? "ki" :
            info.mci_attribute_id == 4 ? "hikari" :
            info.mci_attribute_id == 5 ? "yami" : string.Empty;
        // For example, attribute 2 with rarity 3 gives "thumbnail_mizu_bg", "thumbnail_mizu_frame"
        // and, because the format puts its second argument first, "thumbnail_sr_mizu".
        var rarity = info.mci_rarity == 1 ? "n" :
            info.mci_rarity == 2 ? "r" :
            info.mci_rarity == 3 ? "sr" :
            info.mci_rarity == 4 ? "ssr" : string.Empty;
        Background.spriteName = string.Format("thumbnail_{0}_bg", attribute);
        Frame.spriteName = string.Format("thumbnail_{0}_frame", attribute);
        Rarity.spriteName = string.Format("thumbnail_{1}_{0}", attribute, rarity);

        // Each marker is shown only when its flag equals exactly 1.
        TypeFront1.gameObject.SetActive(info.mci_best_place_flont1 == 1);
        TypeFront2.gameObject.SetActive(info.mci_best_place_flont2 == 1);
        TypeSide1.gameObject.SetActive(info.mci_best_place_side1 == 1);
        TypeSide2.gameObject.SetActive(info.mci_best_place_side2 == 1);
        TypeBehind1.gameObject.SetActive(info.mci_best_place_behind1 == 1);
        TypeBehind2.gameObject.SetActive(info.mci_best_place_behind2 == 1);
    }
}
