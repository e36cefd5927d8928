using System;
using System.Collections;
using UnityEngine;
using UniRx;

/// <summary>
/// 拡張画面
///
/// What the card box and the friend limit expansions share: spends one stone to raise a capacity
/// (ExchangeStone). The screen has no view of its own: it asks in a message dialog, shows the
/// outcome, then closes.
/// </summary>
public abstract class ShopExpansionScene : MonoBehaviour {

    [SerializeField]
    CharacterBoxShortageDialog ShortagePrefab;

    /// <summary>ExchangeStone の action_type</summary>
    protected abstract int ExchangeStoneType { get; }

    protected abstract string Caption { get; }

    /// <summary>{0} is the stones held, {1} those left.</summary>
    protected abstract string Message { get; }

    /// <summary>{0} is the capacity before, {1} after.</summary>
    protected abstract string CompletionMessage { get; }

    /// <summary>The capacity that the stone raises.</summary>
    protected abstract int Capacity { get; }

    /// <summary>Closes the screen, after the capacity was raised or not.</summary>
    protected abstract void Close(bool isExpanded);

    /// <summary>Inits the shortage dialog with the screens that the stone purchase hides.</summary>
    protected abstract void InitShortageDialog(CharacterBoxShortageDialog dialog);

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
            Close(false);
            yield break;
        }

        // 確認.
        bool? isOk = null;
        var dialog = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject, () => {
            // Closing by the back key or the cover counts as a no.
            if (isOk == null) isOk = false;
        }).GetComponent<MessageDialog>();
        dialog.SetMessage(Caption, string.Format(Message, PlayerData.Status.Stones, PlayerData.Status.Stones - 1));
        dialog.AddButton("いいえ", () => isOk = false, "red");
        dialog.AddButton("拡張する", () => isOk = true, "bule");
        while (isOk == null)
        { yield return null; }

        if (isOk == false)
        {
            Close(false);
            yield break;
        }

        // 拡張実行.
        int prevCapacity = Capacity;
        var gen = new WebAPI.Gen.ExchangeStone(ExchangeStoneType, 1);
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
            Close(false);
            yield break;
        }

        // 完了.
        bool closed = false;
        var completion = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject, () => { closed = true; }).GetComponent<MessageDialog>();
        completion.SetMessage(Caption, string.Format(CompletionMessage, prevCapacity, Capacity));
        completion.AddButton("OK", null, "bule");
        while (!closed)
        { yield return null; }

        Close(true);
    }

    IEnumerator ShortageRoutine()
    {
        bool closed = false;
        var dialog = CommonUI.OpenDialog(ShortagePrefab.gameObject, () => { closed = true; }).GetComponent<CharacterBoxShortageDialog>();
        InitShortageDialog(dialog);
        while (!closed)
        { yield return null; }
    }
}
