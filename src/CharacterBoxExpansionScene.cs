using System;
using System.Collections;
using UnityEngine;
using UniRx;

/// <summary>
/// 鬼人ボックス拡張
///
/// Spends one stone to raise how many cards the player may hold (ExchangeStone). The screen has no
/// view of its own: it asks in a message dialog, shows the outcome, then closes.
/// </summary>
public class CharacterBoxExpansionScene : MonoBehaviour {

    /// <summary>ExchangeStone の action_type</summary>
    const int EXCHANGE_STONE_TYPE = 3;

    const string CAPTION = "鬼人ボックス拡張";
    const string MESSAGE = "鬼呪石を1個使用して\n鬼人ボックスを拡張しますか？\n\n所持鬼呪石　{0}個　→　[FFF000]{1}[-]個";
    const string COMPLETION_MESSAGE = "鬼人ボックスを拡張しました。\n所持上限　{0}体　→　[FFF000]{1}[-]体";

    [SerializeField]
    CharacterBoxShortageDialog ShortagePrefab;

    static System.Action mOnExpand;
    static System.Action mOnClose;
    static Transform mTarget;
    static CharacterBoxExpansionScene mScene;

    Transform mShopTarget;
    bool mIsExpanded;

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

    void Close()
    {
        if (mIsExpanded && mOnExpand != null)
        {
            mOnExpand();
        }
        ShopMenuBase.Close<CharacterBoxExpansionScene>(ref mScene, gameObject, mOnClose);
    }

    void Awake()
    {
        // The shop is not there when the box is expanded from a quest or the present box.
        var shop = GameObject.Find("ShopScene");
        mShopTarget = (shop != null) ? shop.transform : null;

        ShopMenuBase.Open(null);
    }

    // 有効化時に自動で呼ばれる。
    void OnEnable()
    {
        mIsExpanded = false;
        StartCoroutine(ExpansionRoutine());
    }

    IEnumerator ExpansionRoutine()
    {
        // 鬼呪石不足.
        if (PlayerData.Status.Stones <= 0)
        {
            yield return StartCoroutine(ShortageRoutine());
            Close();
            yield break;
        }

        // 確認.
        bool? isOk = null;
        var dialog = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject, () => {
            // Closing by the back key or the cover counts as a no.
            if (isOk == null) isOk = false;
        }).GetComponent<MessageDialog>();
        dialog.SetMessage(CAPTION, string.Format(MESSAGE, PlayerData.Status.Stones, PlayerData.Status.Stones - 1));
        dialog.AddButton("いいえ", () => isOk = false, "red");
        dialog.AddButton("拡張する", () => isOk = true, "bule");
        while (isOk == null)
        { yield return null; }

        if (isOk == false)
        {
            Close();
            yield break;
        }

        // 拡張実行.
        int prevCapacity = PlayerData.Status.CardCapacity;
        var gen = new WebAPI.Gen.ExchangeStone(EXCHANGE_STONE_TYPE, 1);
        Exception error = null;
        using (CommonUI.ShowLoadingIndicator())
        {
            gen.Call();
            while (!gen.isDone)
            { yield return null; }

            error = gen.error;
            if (error == null)
            {
                PlayerData.Status.Stones = gen.result.total_stones;
                // The reply carries only the stones, so the new capacity is read again.
                var getInfo = PlayerDataManager.GetInfo(PlayerDataManager.InfoKey.Player).ToLazyTask();
                yield return getInfo.Start();
                error = getInfo.Exception;
            }
        }

        if (error != null)
        {
            var apiError = error as WebAPI.WebAPIException;
            if (apiError != null && apiError.ErrorCode == 90303)
            {
                yield return StartCoroutine(ShortageRoutine());
            }
            else
            {
                SceneManager.ErrorHandler(error);
            }
            Close();
            yield break;
        }

        mIsExpanded = true;

        // 完了.
        bool closed = false;
        var completion = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject, () => { closed = true; }).GetComponent<MessageDialog>();
        completion.SetMessage(CAPTION, string.Format(COMPLETION_MESSAGE, prevCapacity, PlayerData.Status.CardCapacity));
        completion.AddButton("OK", null, "bule");
        while (!closed)
        { yield return null; }

        Close();
    }

    IEnumerator ShortageRoutine()
    {
        bool closed = false;
        var dialog = CommonUI.OpenDialog(ShortagePrefab.gameObject, () => { closed = true; }).GetComponent<CharacterBoxShortageDialog>();
        dialog.Init(mShopTarget, mTarget);
        while (!closed)
        { yield return null; }
    }
}
