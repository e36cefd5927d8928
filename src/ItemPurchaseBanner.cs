/*
 * Shows one shop product and buys it with stones. OnTapPurchase checks the cached stone count and
 * either opens the shortage dialog or asks for confirmation. Confirming runs CallBuyProduct, which
 * calls BuyProduct behind a loading indicator, writes the reply's totals into PlayerData and
 * reports the purchase. Init must run before a tap, since it sets mProduct and mScene.
 */
using System.Collections;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.GetShopList;

/// <summary>
/// One product of the item shop. Its price is paid in stones; BuyProduct answers the new totals
/// and the item counts.
/// </summary>
public class ItemPurchaseBanner : MonoBehaviour {

    [SerializeField]
    UILabel Name;

    [SerializeField]
    UILabel Text;

    [SerializeField]
    UILabel Price;

    [SerializeField]
    UITexture Image;

    [SerializeField]
    CharacterBoxShortageDialog ShortagePrefab;

    string CaptionText = "アイテム購入確認";
    string MessageText = "{0}を\n鬼呪石{1}個で購入します。\n\n所持鬼呪石\n{2}個　→　[FFF000]{3}[-]個";
    string RightButtonName = "購入する";
    string LeftButtonName = "いいえ";
    string mInitPrice = "鬼呪石{0}個";

    GetShopListResponse.mNowBanner mProduct;
    ItemPurchaseScene mScene;

    public void Init(GetShopListResponse.mNowBanner product, Texture image, ItemPurchaseScene scene)
    {
        mProduct = product;
        mScene = scene;

        Name.text = product.product_name;
        Text.text = product.product_text;
        // For example, a price of 120 fills mInitPrice as 鬼呪石120個.
        Price.text = string.Format(mInitPrice, product.price);
        Image.mainTexture = image;
    }

    public void OnTapPurchase()
    {
        SoundManager.Play(SoundID.SE_0002);

        // This check uses only the locally cached count, so the server can still refuse the
        // purchase with error 90303, which CallBuyProduct handles.
        if (PlayerData.Status.Stones < mProduct.price)
        {
            OpenShortageDialog();
            return;
        }

        MessageDialog dialog = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        // For example, with 500 stones and a price of 120, the message shows 500 before and 380
        // after.
        dialog.SetMessage(CaptionText, string.Format(MessageText, mProduct.product_name, mProduct.price, PlayerData.Status.Stones, PlayerData.Status.Stones - mProduct.price));
        dialog.AddButton(LeftButtonName, null, "red");
        dialog.AddButton(RightButtonName, () => StartCoroutine(CallBuyProduct()), "bule");
    }

    IEnumerator CallBuyProduct()
    {
        var gen = new WebAPI.Gen.BuyProduct(mProduct.product_id);
        using (CommonUI.ShowLoadingIndicator(false))
        {
            gen.Call();
            // This polls once per frame; the loading indicator closes when the using block ends,
            // before the result is read.
            while (!gen.isDone)
            { yield return null; }
        }

        if (gen.error != null)
        {
            var apiError = gen.error as WebAPIException;
            // 鬼呪石不足.
            if (apiError != null && apiError.ErrorCode == 90303)
            {
                OpenShortageDialog();
            }
            else
            {
                SceneManager.ErrorHandler(gen.error);
            }
            yield break;
        }

        var result = gen.result;
        PlayerData.Status.Stones = result.total_stone;
        PlayerData.Status.Gold = result.total_gold;
        // Counts are totals; items the player did not own yet are created.
        foreach (var key in result.result_item_list.Keys)
        {
            // Keys are item ids as strings; int.Parse throws on a key that is not a number.
            var id = int.Parse(key);
            Data.Player.Item item;
            if (!PlayerData.Item.TryGetValue(id, out item))
            {
                item = PlayerData.Item[id] = new Data.Player.Item() { Id = id };
            }
            item.Count = result.result_item_list[key];
        }

        MessageDialog dialog = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        dialog.SetMessage("購入完了", string.Format("{0}を購入しました。", mProduct.product_name));
        dialog.AddButton("OK", null, "bule");
    }

    void OpenShortageDialog()
    {
        var dialog = CommonUI.OpenDialog(ShortagePrefab.gameObject).GetComponent<CharacterBoxShortageDialog>();
        dialog.Init(mScene.shopScene.transform, mScene.transform);
    }
}
