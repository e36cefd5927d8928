using UnityEngine;

/// <summary>
/// 鬼人ボックス拡張
///
/// Spends one stone to raise how many cards the player may hold (ShopExpansionScene).
/// </summary>
public class CharacterBoxExpansionScene : ShopExpansionScene {

    static System.Action mOnExpand;
    static System.Action mOnClose;
    static Transform mTarget;
    static CharacterBoxExpansionScene mScene;

    Transform mShopTarget;

    protected override int ExchangeStoneType { get { return 3; } }

    protected override string Caption { get { return "鬼人ボックス拡張"; } }

    protected override string Message { get { return "鬼呪石を1個使用して\n鬼人ボックスを拡張しますか？\n\n所持鬼呪石　{0}個　→　[FFF000]{1}[-]個"; } }

    protected override string CompletionMessage { get { return "鬼人ボックスを拡張しました。\n所持上限　{0}体　→　[FFF000]{1}[-]体"; } }

    protected override int Capacity { get { return PlayerData.Status.CardCapacity; } }

    /// <summary>
    /// 開こうとする
    /// </summary>
    /// <param name="onExpand">Runs after the box has been expanded, before onClose.</param>
    /// <param name="onClose">Runs when the screen closes, expanded or not.</param>
    /// <param name="target">
    /// Any object of the screen this was opened from, whose root is hidden with the shop while
    /// stones are bought.
    /// </param>
    public static void Open(System.Action onExpand, System.Action onClose, Transform target = null)
    {
        mOnExpand = onExpand;
        mOnClose = onClose;
        mTarget = target;

        ShopMenuBase.Init<CharacterBoxExpansionScene>(null, mScene, "CharacterBoxExpansionScene");
    }

    protected override void Close(bool isExpanded)
    {
        if (isExpanded && mOnExpand != null)
        {
            mOnExpand();
        }
        ShopMenuBase.Close<CharacterBoxExpansionScene>(ref mScene, gameObject, mOnClose);
    }

    protected override void InitShortageDialog(CharacterBoxShortageDialog dialog)
    {
        dialog.Init(mShopTarget, mTarget);
    }

    void Awake()
    {
        // The shop is not there when the box is expanded from a quest or the present box.
        var shop = GameObject.Find("ShopScene");
        mShopTarget = (shop != null) ? shop.transform : null;

        ShopMenuBase.Open(null);
    }
}
