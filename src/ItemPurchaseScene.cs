using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// アイテム購入
///
/// Lists the products of the shop (ShopSceneContext.shopList, with the images it loaded) one
/// ItemPurchaseBanner each; a banner buys its product with stones.
/// </summary>
public class ItemPurchaseScene : MonoBehaviour {

    [SerializeField]
    int ScrollNumber = 7;

    [SerializeField]
    QuestScrollView ScrollView;

    [SerializeField]
    GameObject BannerPrefab;

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static ItemPurchaseScene mScene;

    ShopScene mShopScene;

    public ShopScene shopScene { get { return mShopScene; } }

    /// <summary>
    /// 開こうとする
    /// </summary>
    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        // Android戻るボタン設定.
        IDisposable token = CommonUI.BackButton.AddCallback(() =>
        {
            UnityEngine.Object.FindObjectOfType<ItemPurchaseScene>().OnClose();
        });
        mOnClose += token.Dispose;

        ShopMenuBase.Init<ItemPurchaseScene>(mOnOpen, mScene, "ItemPurchaseScene");
    }

    public void OnClose()
    {
        SoundManager.Play(SoundID.SE_0003);
        ShopMenuBase.Close<ItemPurchaseScene>(ref mScene, gameObject, mOnClose);
    }

    void Awake()
    {
        // Requires a GameObject named "ShopScene" carrying ShopScene, whose context holds the
        // product list.
        mShopScene = GameObject.Find("ShopScene").GetComponent<ShopScene>();

        ShopMenuBase.Open(mOnOpen);
    }

    // The scroll view finds its grid in its own Awake, so the banners are built after every Awake.
    void Start()
    {
        var context = mShopScene.context;

        // Keys are numeric strings; sorting by their integer value keeps "10" after "9".
        var childs = context.shopList.disp_list.OrderBy(x => int.Parse(x.Key)).Select(node => {
            GameObject child = NGUITools.AddChild(ScrollView.gameObject, BannerPrefab);
            var banner = child.GetComponent<ItemPurchaseBanner>();
            var texture = context.assets.Get(ShopSceneContext.PATH_BACKGROUND + node.Value.product_image) as Texture;
            banner.Init(node.Value, texture, this);
            return child;
        }).ToArray();

        ScrollView.Init(childs);

        // Scrolling is enabled only when there are more banners than ScrollNumber.
        ScrollView.GetComponent<UIScrollView>().enabled = childs.Length > ScrollNumber;
    }
}
