using UnityEngine;

/// <summary>
/// 友達上限拡張
///
/// Spends one stone to raise how many friends the player may have (ShopExpansionScene).
/// </summary>
public class FriendMaximumExpansionScene : ShopExpansionScene {

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static FriendMaximumExpansionScene mScene;

    ShopScene mShopScene;

    protected override int ExchangeStoneType { get { return 4; } }

    protected override string Caption { get { return "友達上限拡張"; } }

    protected override string Message { get { return "鬼呪石を1個使用して\n友達の上限を拡張しますか？\n\n所持鬼呪石　{0}個　→　[FFF000]{1}[-]個"; } }

    protected override string CompletionMessage { get { return "友達の上限を拡張しました。\n上限　{0}人　→　[FFF000]{1}[-]人"; } }

    protected override int Capacity { get { return PlayerData.Status.FriendCapacity; } }

    /// <summary>
    /// 開こうとする
    /// </summary>
    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        ShopMenuBase.Init<FriendMaximumExpansionScene>(mOnOpen, mScene, "FriendMaximumExpansionScene");
    }

    protected override void Close(bool isExpanded)
    {
        ShopMenuBase.Close<FriendMaximumExpansionScene>(ref mScene, gameObject, mOnClose);
    }

    protected override void InitShortageDialog(CharacterBoxShortageDialog dialog)
    {
        dialog.Init(mShopScene.transform, transform);
    }

    void Awake()
    {
        // Requires a GameObject named "ShopScene" carrying ShopScene; the shortage dialog hides it.
        mShopScene = GameObject.Find("ShopScene").GetComponent<ShopScene>();

        ShopMenuBase.Open(mOnOpen);
    }
}
