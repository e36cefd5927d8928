/*
 * Confirms denial of one incoming friend request. Init takes the player id from the tapped banner.
 * OnTapOk hides the window and starts CallGen, which sends a deny request under a loading
 * indicator and waits for the reply. On success it lowers the shared approval count by one before
 * rebuilding the banners. Errors open a status dialog, reset the banners, or go to the global
 * handler, and the dialog destroys itself afterwards in every case.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WebAPI;

public class FriendDenialDialog : MonoBehaviour
{
    [SerializeField]
    private FriendBanner Banner;
    [SerializeField]
    FriendBannerManager FriendBannerManager;
    [SerializeField]
    GameObject CollectiveDenialButton;
    [SerializeField]
    GameObject Window;

    [SerializeField]
    private GameObject MessageDialogPrefab;
    [SerializeField]
    string StatusErrorCaption;
    [SerializeField, Multiline()]
    string StatusErrorMessage;
    [SerializeField]
    string YesButtonName;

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
        // Hiding the window, not the object, lets the coroutine keep running until the reply has
        // been handled.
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
        // The indicator stays up until the reply has been handled. The using block releases it
        // before the dialog is destroyed.
        using (CommonUI.ShowLoadingIndicator(false))
        {
            var generator = new WebAPI.Gen.FriendManager(mFriendPlayerId, WebAPI.Gen.FriendApiType.FriendIgnore);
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
                            // Besides resetting the banners, this hides the bulk-deny button and
                            // zeroes the footer count, the same steps FriendApprovalScene takes
                            // for this code.
                            CollectiveDenialButton.SetActive(false);
                            FriendBannerManager.SetNoneBanner(0);
                            CommonUI.Instance.Footer.UpdateFriendApprovingCount(0);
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
                // The count lives in the FriendInfoManager reached through FriendBannerManager and
                // is lowered locally, not read from the reply. If three requests were waiting, it
                // becomes 2 and the footer shows 2.
                FriendBannerManager.friendInfoManager.approvalCount -= 1;
                CommonUI.Instance.Footer.UpdateFriendApprovingCount(FriendBannerManager.friendInfoManager.approvalCount);
                FriendBannerManager.SetBanner(generator.result);
            }
        }
        Destroy(gameObject);
    }
    private void SetStatusError()
    {
        var dialog = CommonUI.OpenDialog(
                        MessageDialogPrefab, () =>
                        {
                            // Closing the dialog reloads FriendScene with a new, empty
                            // FriendSceneContext that fetches the friend list again in PreLoad.
                            SceneManager.ChangeScene("FriendScene", new FriendSceneContext(), false);
                        }).GetComponent<MessageDialog>();
        dialog.SetMessage(StatusErrorCaption, StatusErrorMessage);
        dialog.AddButton(YesButtonName, null, "bule");
    }

}
