/*
 * Confirms withdrawing a friend request this player sent. Init copies the tapped banner and keeps
 * its player id. OnTapOk hides the window but keeps the object alive, then starts CallGen. CallGen
 * sends the withdrawal request, waits, and either rebuilds the banners from the reply or handles
 * the error before the dialog destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WebAPI;
using TimeSpan = System.TimeSpan;
using System.Collections;

public class FriendWithdrawalDialog : MonoBehaviour
{
    [SerializeField]
    private FriendBanner Banner;
    [SerializeField]
    FriendBannerManager FriendBannerManager;
    [SerializeField]
    GameObject Window;

    [SerializeField]
    string StatusErrorCaption;
    [SerializeField, Multiline()]
    string StatusErrorMessage;
    [SerializeField]
    string YesButtonName;

    [SerializeField]
    GameObject MessageDialogPrefab;

    int mFriendPlayerId;

    /// <summary>
    /// バナー情報を元に認証
    /// </summary>
    public void Init(FriendBanner friendBanner)
    {
        Banner.Init(friendBanner);
        mFriendPlayerId = friendBanner.playerId;
    }

    public void OnTapOk()
    {
        SoundManager.Play(SoundID.SE_0002);
        // Only the window is hidden, so this component survives for the coroutine started next.
        Window.SetActive(false);
        StartCoroutine(CallGen());
    }
    public void OnTapCancel()
    {
        SoundManager.Play(SoundID.SE_0003);
        Destroy(gameObject);
    }
    private IEnumerator CallGen()
    {
        var generator = new WebAPI.Gen.FriendManager(mFriendPlayerId, WebAPI.Gen.FriendApiType.FriendWithdrawal);
        generator.Call();
        while (!generator.isDone) yield return null;

        // API errors are sorted by code. Unlisted codes, and any exception that is not a
        // WebAPIException, go to SceneManager.ErrorHandler.
        if (generator.error != null)
        {
            var err = generator.error;
            if (err is WebAPIException)
            {
                switch (((WebAPIException)err).ErrorCode)
                {
                    case 91206: // ステータスERROR
                        SetStatusError();
                        break;
                    case 91211: // 指定したユーザがみつからない
                        // A player who cannot be found only causes a banner reset; the counts and
                        // the footer are left unchanged.
                        FriendBannerManager.SetNoneBanner(0);
                        break;
                    default:
                        SceneManager.ErrorHandler(generator.error);
                        break;
                }
            }
            else
            {
                SceneManager.ErrorHandler(generator.error);
            }
        }
        else
        {
            // The banners are rebuilt straight from the server's reply.
            FriendBannerManager.SetBanner(generator.result);
        }
        // Runs after every outcome, once any error dialog has been opened.
        Destroy(gameObject);
    }
    private void SetStatusError()
    {
        var dialog = CommonUI.OpenDialog(
                        MessageDialogPrefab, () =>
                        {
                            // Closing the dialog reloads FriendScene with a new, empty
                            // FriendSceneContext, whose PreLoad fetches the friend list again.
                            SceneManager.ChangeScene("FriendScene", new FriendSceneContext(), false);
                        }).GetComponent<MessageDialog>();
        dialog.SetMessage(StatusErrorCaption, StatusErrorMessage);
        dialog.AddButton(YesButtonName, null, "bule");
    }
}
