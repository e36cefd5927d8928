/*
 * Lets the player enter a player ID and a transfer code, then runs the transfer. OK checks that
 * both fields are filled and then runs TransferRoutine as an observable coroutine. The routine
 * calls ExecTransfer behind a loading indicator and maps two known web API error codes to message
 * dialogs. It then waits for the success dialog to close, rebuilds master data, and reloads player
 * info, defense schedule, PvP party and CardSpecialForce in sequence. Finally it moves to the
 * initial download scene. Init hides the shared header and footer, and Dispose shows them again.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

public class DataTransferCodeInputScene : MonoBehaviour, IScene 
{
    public UIInput UserIDField;
    public UIInput TransferCodeField;
    
    public UIButton OKButton;
    public UIButton BackButton;
    
    public MessageDialog MessageDialogPrefab;

    private static readonly string InvalidInputMessage =
            "誤ったプレイヤーＩＤもしくは引き継ぎコードが入力されています。正しく入力してください。";

    private static readonly string ExpiredMessage =
            "引き継ぎコードの有効期限を過ぎています。\n前の端末で取得し直してから再度引き継ぎコードを入力してください。";

	public IEnumerator Init()
	{
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);
		
		EventDelegate.Set(OKButton.onClick, OnTapOKButton);
		EventDelegate.Set(BackButton.onClick, OnTapBackButton);
		CommonUI.BackButton.AddCallback(OnTapBackButton, true);
		
		yield break;
	}
	
	public IEnumerator Unload()
	{
		yield break;
	}
	
	public IEnumerator Dispose()
	{
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.Footer.gameObject.SetActive(true);
		
		yield break;
	}

    void OnTapOKButton()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);
        // Null or empty input is rejected locally with the same dialog used for an unknown code,
        // so no request is sent.
        if (string.IsNullOrEmpty(UserIDField.value) || string.IsNullOrEmpty(TransferCodeField.value))
        {
            ShowInvalidCodeError();
            return;
        }

        // Exceptions rethrown by TransferRoutine arrive here and go to the shared error handler;
        // the two handled error codes end the routine without throwing.
        TransferRoutine()
            .ToObservable()
            .Subscribe(_ => {}, ex => SceneManager.ErrorHandler(ex));
    }

    void ShowInvalidCodeError()
    {
        // The close callback does nothing because no code waits on these error dialogs.
        var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, () => { }).GetComponent<MessageDialog>();
        dialog.SetMessage("引き継ぎコードの入力", InvalidInputMessage);
        dialog.AddButton("OK", dialog.Close);
    }

    void ShowExpiredError()
    {
        var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, () => { }).GetComponent<MessageDialog>();
        dialog.SetMessage("引き継ぎコードの入力", ExpiredMessage);
        dialog.AddButton("OK", dialog.Close);
    }

    IEnumerator TransferRoutine()
    {
        // The using block disposes the loading indicator on every exit from it, including yield
        // break and a rethrown exception.
        using (CommonUI.ShowLoadingIndicator(false))
        {
            var transferTask = PlayerDataManager.ExecTransfer(UserIDField.value, TransferCodeField.value).ToLazyTask();
            yield return transferTask.Start();

            if (transferTask.Exception != null)
            {
                var codeError = transferTask.Exception as WebAPI.WebAPIException;
                if (codeError != null)
                {
                    // マスタにないコードを指定された
                    if (codeError.ErrorCode == 91604)
                    {
                        ShowInvalidCodeError();
                        yield break;
                    }

                    // 有効期限切れ
                    if (codeError.ErrorCode == 91605)
                    {
                        ShowExpiredError();
                        yield break;
                    }
                }

                // Any other failure, whether a web API error or not, is rethrown so that the
                // subscriber in OnTapOKButton passes it to SceneManager.ErrorHandler.
                throw transferTask.Exception;
            }
        }

        // The flag is set only by the callback passed to OpenDialog, and the loop below polls it
        // once per frame. The follow-up loading therefore starts only after that callback has run.
        var closed = false;
        var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, () => { closed = true; }).GetComponent<MessageDialog>();
        dialog.SetMessage("引き継ぎコードの入力", "引継ぎコードが入力されました。\nデータが引き継がれました。");
        dialog.AddButton("OK", dialog.Close);

        while (!closed)
        {
            yield return null;
        }

        using (CommonUI.ShowLoadingIndicator(false))
        {
            // 引き継ぎ後に実施するマスタ構築
            var masterDataInitTask = MasterDataManager.Init().ToLazyTask();
            yield return masterDataInitTask.Start();
            if (masterDataInitTask.Exception != null)
            {
                throw masterDataInitTask.Exception;
            }

            // GetInfo's values are mapped to Unit so they can be concatenated with the other Unit
            // streams. Concat subscribes to each stream only after the previous one completes, so
            // the requests run one after another.
            var getInfoTask = PlayerDataManager.GetInfo(
                PlayerDataManager.InfoKey.Player,
                PlayerDataManager.InfoKey.Card,
                PlayerDataManager.InfoKey.Party,
                PlayerDataManager.InfoKey.Item)
                .Select(_ => Unit.Default)
                .Concat(PlayerDataManager.GetDefenseSchedule())
                .Concat(PlayerDataManager.GetPvpParty())
                .Concat(CardSpecialForce.Init())
                .ToLazyTask();
            yield return getInfoTask.Start();
            if (getInfoTask.Exception != null)
            {
                throw getInfoTask.Exception;
            }
        }

        var context = new InitialDownloadSceneContext();
        SceneManager.ChangeScene<InitialDownloadSceneContext>("InitialDownloadScene", context);
    }
	 
	void OnTapBackButton()
	{
        SoundManager.Play(SoundID.SE_0003, false, 2);
        SceneManager.ChangeScene("TitleScene");
	}
}
