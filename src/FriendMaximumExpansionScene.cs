using System;
using System.Collections;
using UnityEngine;
using UniRx;

/// <summary>
/// 友達上限拡張
///
/// Spends one stone to raise how many friends the player may have (ExchangeStone). The screen has
/// no view of its own: it asks in a message dialog, shows the outcome, then closes.
/// </summary>
public class FriendMaximumExpansionScene : MonoBehaviour {

    /// <summary>ExchangeStone の action_type</summary>
    const int EXCHANGE_STONE_TYPE = 4;

    const string CAPTION = "友達上限拡張";
    const string MESSAGE = "鬼呪石を1個使用して\n友達の上限を拡張しますか？\n\n所持鬼呪石　{0}個　→　[FFF000]{1}[-]個";
    const string COMPLETION_MESSAGE = "友達の上限を拡張しました。\n上限　{0}人　→　[FFF000]{1}[-]人";

    [SerializeField]
    CharacterBoxShortageDialog ShortagePrefab;

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static FriendMaximumExpansionScene mScene;

    ShopScene mShopScene;

    /// <summary>
    /// 開こうとする
    /// </summary>
    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        ShopMenuBase.Init<FriendMaximumExpansionScene>(mOnOpen, mScene, "FriendMaximumExpansionScene");
    }

    void Close()
    {
        ShopMenuBase.Close<FriendMaximumExpansionScene>(ref mScene, gameObject, mOnClose);
    }

    void Awake()
    {
        // Requires a GameObject named "ShopScene" carrying ShopScene; the shortage dialog hides it.
        mShopScene = GameObject.Find("ShopScene").GetComponent<ShopScene>();

        ShopMenuBase.Open(mOnOpen);
    }

    // 有効化時に自動で呼ばれる。
    void OnEnable()
    {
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
        int prevCapacity = PlayerData.Status.FriendCapacity;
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

        // 完了.
        bool closed = false;
        var completion = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject, () => { closed = true; }).GetComponent<MessageDialog>();
        completion.SetMessage(CAPTION, string.Format(COMPLETION_MESSAGE, prevCapacity, PlayerData.Status.FriendCapacity));
        completion.AddButton("OK", null, "bule");
        while (!closed)
        { yield return null; }

        Close();
    }

    IEnumerator ShortageRoutine()
    {
        bool closed = false;
        var dialog = CommonUI.OpenDialog(ShortagePrefab.gameObject, () => { closed = true; }).GetComponent<CharacterBoxShortageDialog>();
        dialog.Init(mShopScene.transform, transform);
        while (!closed)
        { yield return null; }
    }
}
