/*
 * Runs the screen that lists incoming friend requests and can deny them all at once. Open stores
 * the open and close callbacks in static fields, registers a back-button handler and asks
 * ShopMenuBase to show the screen. Awake then finds the FriendScene, sets the bulk-deny button
 * from the waiting list and calls ShopMenuBase.Open. Update waits until FriendScene reports it has
 * loaded, then builds the banners once. Bulk denial sends one deny request per waiting entry in
 * turn and rebuilds the banners from the last successful reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WebAPI;
using static WebAPI.Gen.GetFriendList;

public class FriendApprovalScene : MonoBehaviour
{
    [SerializeField]
    FriendBannerManager FriendBannerManager;
    [SerializeField]
    GameObject MessageDialogPrefab;
    [SerializeField]
    GameObject CollectiveDenialButton;
    [SerializeField, Multiline()]
    string CollectiveDenialMessage;
    [SerializeField]
    string CollectiveDenialCaption;
    [SerializeField]
    string OkButtonName;
    [SerializeField]
    string CancelButtonName;

    [SerializeField]
    string StatusErrorCaption;
    [SerializeField, Multiline()]
    string StatusErrorMessage;
    [SerializeField]
    string YesButtonName;

    /// <summary>
    /// These fields are static so that Open, which runs before any instance exists, can hand the
    /// callbacks to the instance's Awake and OnClose.
    /// </summary>
    static System.Action mOnOpen;
    static System.Action mOnClose;
    static FriendApprovalScene mScene;

    private FriendScene mFriendScene;
    private bool mIsInit = false;

    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        // The handler looks the screen up at tap time, because no instance may exist yet when Open
        // runs.
        var dispose = CommonUI.BackButton.AddCallback(() =>
        {
            FindObjectOfType<FriendApprovalScene>().OnClose();
        });

        // Chaining Dispose onto the close callback removes the back-button handler whenever that
        // callback is invoked.
        mOnClose += dispose.Dispose;
        ShopMenuBase.Init<FriendApprovalScene>(mOnOpen, mScene, "FriendApprovalScene");
    }

    public void OnClose()
    {
        SoundManager.Play(SoundID.SE_0003);
        ShopMenuBase.Close<FriendApprovalScene>(ref mScene, gameObject, mOnClose);
    }

    /// <summary>まとめて拒否ボタンをおす</summary>
    public void OnTapCollectiveDenial()
    {
        SoundManager.Play(SoundID.SE_0002);
        var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
        dialog.SetMessage(CollectiveDenialCaption, CollectiveDenialMessage);
        dialog.AddButton(CancelButtonName, null, "red");
        // Only OK starts the denial; Cancel carries no action.
        dialog.AddButton(OkButtonName, OnTapCollectiveDenialOk, "bule");
    }

    /// <summary>まとめて拒否</summary>
    public void OnTapCollectiveDenialOk()
    {
        StartCoroutine(CallGen());
    }


    private void Awake()
    {
        // Relies on a GameObject named FriendScene existing when this screen wakes. The reference
        // is reused by Update, OnEnable and CallGen.
        mFriendScene = GameObject.Find("FriendScene").GetComponent<FriendScene>();

        // The bulk-deny button is shown only while at least one request waits: three entries show
        // it, zero hide it.
        if(mFriendScene.context.friendList.approval_wait_list.Count > 0)
        {
            CollectiveDenialButton.SetActive(true);
        }
        else 
        {
            CollectiveDenialButton.SetActive(false);
        }

        ShopMenuBase.Open(mOnOpen);
    }

    private void Update()
    {
        // isLoad becomes true in FriendScene.Init. Until then the check repeats every frame and no
        // banners are built.
        if (!mFriendScene.isLoad) return;
        if (mIsInit) return;

        FriendBannerManager.SetApprovalWaitBanner(mFriendScene.context.friendList, mFriendScene.friendInfoManager);
        mIsInit = true;
    }


    private void OnEnable()
    {
        // The guard skips the first activation, which comes before Update has built the banners.
        // Later activations refresh only the friend numbers.
        if (mIsInit == true)
        {
            FriendBannerManager.SetFriendNumberValue();
        }
    }

    private IEnumerator CallGen()
    {
        // Holds the most recent successful reply. If every request failed it stays null, and the
        // banners are left untouched.
        WebAPI.Gen.FriendManager.FriendManagerResponse last = null;
        // The loading indicator covers the whole loop and is released when the using block ends.
        using (CommonUI.ShowLoadingIndicator(false))
        {
            // Requests go out one at a time, each waiting for the previous reply. Keys are parsed
            // as player ids, so a non-numeric key makes int.Parse throw.
            foreach (var list in mFriendScene.context.friendList.approval_wait_list)
            {
                var generator = new WebAPI.Gen.FriendManager(int.Parse(list.Key), WebAPI.Gen.FriendApiType.FriendIgnore);
                generator.Call();
                while (!generator.isDone) yield return null;

                if (generator.error != null)
                {
                    var err = generator.error;
                    if (err is WebAPIException)
                    {
                        // After an API error is handled, the loop goes on to the next entry. Only
                        // the non-API branch below leaves the loop.
                        switch (((WebAPIException)err).ErrorCode)
                        {
                            case 91206: // ステータスERROR
                                SetStatusError();
                                break;
                            case 91211: // 指定したユーザがみつからない
                                // A player who cannot be found clears the banners, hides the
                                // bulk-deny button and zeroes the footer count.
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
                        break;
                    }
                }
                else
                {
                    // The footer is zeroed on each success; the banners and button state come from
                    // the last reply after the loop.
                    CommonUI.Instance.Footer.UpdateFriendApprovingCount(0);
                    last = generator.result;
                }
            }
        }
        // The banners reload from the last reply, which holds the requests still waiting.
        if (last != null)
        {
            // A null waiting list in the reply means nothing is left to deny, so the button is
            // hidden.
            CollectiveDenialButton.SetActive(last.result.approvalWait != null);
            FriendBannerManager.SetBanner(last);
        }
        yield break;
    }
    private void SetStatusError()
    {
        var dialog = CommonUI.OpenDialog(
                        MessageDialogPrefab, () =>
                        {
                            SceneManager.ChangeScene("FriendScene", new FriendSceneContext(), false);
                        }).GetComponent<MessageDialog>();
        dialog.SetMessage(StatusErrorCaption, StatusErrorMessage);
        dialog.AddButton(YesButtonName, null, "bule");
    }
}
