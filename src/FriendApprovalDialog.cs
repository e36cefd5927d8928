/*
 * Confirms approval of one incoming friend request and applies the server's answer to the friend
 * screen. Init copies the tapped banner into the dialog's own banner and keeps its player id.
 * OnTapOk hides the window and starts CallGen. CallGen sends an approval request for that id and
 * polls until it finishes. It then either opens an error dialog or updates the footer's waiting
 * count and the banners through FriendBannerManager. Cancel destroys the dialog without sending
 * anything.
 */
using UnityEngine;
using System.Collections;
using WebAPI;

public class FriendApprovalDialog : MonoBehaviour
{
    [SerializeField]
    FriendBanner Banner;
    [SerializeField]
    private FriendBannerManager FriendBannerManager;
    [SerializeField]
    GameObject Window;

    [SerializeField]
    GameObject MessageDialogPrefab;
    [SerializeField]
    string MyFriendLimitCaption;
    [SerializeField, Multiline()]
    string MyFriendLimitMessage;
    [SerializeField]
    string OpponentFriendLimitCaption;
    [SerializeField, Multiline()]
    string OpponentFriendLimitMessage;
    [SerializeField]
    string YesButtonName;
    [SerializeField]
    string OkButtonName;
    [SerializeField]
    GameObject CollectiveDenialButton;

    [SerializeField]
    string StatusErrorCaption;
    [SerializeField, Multiline()]
    string StatusErrorMessage;

    /// <summary>
    /// Player id taken from the banner in Init; it must be set before OnTapOk, otherwise the
    /// request goes out with the default 0.
    /// </summary>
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
        // Hiding the window instead of destroying the object keeps this component alive, so the
        // coroutine started next can run until the reply arrives.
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
        var generator = new WebAPI.Gen.FriendManager(mFriendPlayerId, WebAPI.Gen.FriendApiType.FriendApproval);
        generator.Call();
        while (!generator.isDone) yield return null;

        // API errors are routed by code to a dialog or a banner reset. Any unlisted code, and any
        // exception that is not a WebAPIException, goes to SceneManager.ErrorHandler.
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
                    case 91207: // 自分フレンド数上限オーバー
                        SetMyFriendLimit();
                        break;
                    case 91208: // 相手フレンド数上限オーバー
                        SetOpponentFriendLimit();
                        break;
                    case 91211: // 指定したユーザがみつからない
                        // The player who sent the request cannot be found, so the banners are
                        // reset and the footer count is cleared instead of showing an error.
                        FriendBannerManager.SetNoneBanner(1);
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
            // On success the reply carries the requests still waiting. A null list means none
            // remain, so the bulk-deny button is hidden and the count set to 0. With two entries
            // left, the footer shows 2.
            if(generator.result.result.approvalWait == null)
            {
                CollectiveDenialButton.SetActive(false);
                CommonUI.Instance.Footer.UpdateFriendApprovingCount(0);
            }
            else
            {
                CommonUI.Instance.Footer.UpdateFriendApprovingCount(generator.result.result.approvalWait.Count);
            }
            // The banners are rebuilt from the same reply whether or not the waiting list was
            // null.
            FriendBannerManager.SetBanner(generator.result);
        }
        // Runs after every outcome, once any error dialog has been opened.
        Destroy(gameObject);
    }
    private void SetStatusError()
    {
        // The callback handed to OpenDialog changes to FriendScene with a new, empty
        // FriendSceneContext, whose PreLoad fetches the friend list again.
        var dialog = CommonUI.OpenDialog(
                        MessageDialogPrefab, () =>
                        {
                            SceneManager.ChangeScene("FriendScene", new FriendSceneContext(), false);
                        }).GetComponent<MessageDialog>();
        dialog.SetMessage(StatusErrorCaption, StatusErrorMessage);
        dialog.AddButton(YesButtonName, null, "bule");
    }
    /// <summary>自分フレンドのMAX数を超えてます</summary>
    private void SetMyFriendLimit()
    {
        // Only an OK button with no action is added, so the banners and counts stay as they were.
        var dialog = CommonUI.OpenDialog(
                        MessageDialogPrefab).GetComponent<MessageDialog>();
        dialog.SetMessage(MyFriendLimitCaption, MyFriendLimitMessage);
        dialog.AddButton(OkButtonName, null, "bule");
    }
    /// <summary> 相手のフレンド数がいっぱいです</summary>
    private void SetOpponentFriendLimit()
    {
        var dialog = CommonUI.OpenDialog(
                        MessageDialogPrefab).GetComponent<MessageDialog>();
        dialog.SetMessage(OpponentFriendLimitCaption, OpponentFriendLimitMessage);
        dialog.AddButton(OkButtonName, null, "bule");
    }
}
