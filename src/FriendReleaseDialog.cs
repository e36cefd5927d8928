/*
 * Confirms removing one friend. Init copies the tapped banner and keeps its player id. OnTapOk
 * starts CallGen, which sends a cancel-type request for that id and waits for it. CallGen then
 * either rebuilds the banners from the reply or handles the error, and destroys the dialog in both
 * cases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WebAPI;

public class FriendReleaseDialog : MonoBehaviour 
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
        StartCoroutine(CallGen());
    }
    public void OnTapCancel()
    {
        SoundManager.Play(SoundID.SE_0003);
        Destroy(gameObject);
    }

    private IEnumerator CallGen()
    {
        var generator = new WebAPI.Gen.FriendManager(mFriendPlayerId, WebAPI.Gen.FriendApiType.FriendCancel);
        generator.Call();
        while (!generator.isDone) yield return null;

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
                        // A player who cannot be found only causes a banner reset; the footer
                        // count is left alone.
                        FriendBannerManager.SetNoneBanner(-1);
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
            // The banners are rebuilt directly from the server's reply, not from local edits.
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
                            // FriendSceneContext that fetches the friend list again.
                            SceneManager.ChangeScene("FriendScene", new FriendSceneContext(), false);
                        }).GetComponent<MessageDialog>();
        dialog.SetMessage(StatusErrorCaption, StatusErrorMessage);
        dialog.AddButton(YesButtonName, null, "bule");
    }
}
