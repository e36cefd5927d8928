/*
 * Drives the friend hub scene. SetContext receives the loaded FriendSceneContext and seeds the
 * shared FriendInfoManager with its counts. Init marks the scene loaded, which the sub-screens
 * poll before building banners, and hooks the back button to return to MypageScene. Each tap
 * handler opens a sub-screen with callbacks that hide this scene's root while it is open and show
 * it again on close. Update pushes the waiting-request count to the footer once, and the badge
 * copies the footer's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.GetFriendList;

public class FriendScene : MonoBehaviour, IScene, IScene<FriendSceneContext>
{
    [SerializeField]
    FriendInfoManager FriendInfoManager;
    [SerializeField]
    GameObject FriendBadge;
    [SerializeField]
    UILabel FriendBadgeLabel;

    private FriendSceneContext mContext;
    private bool mIsLoad;
    private bool mIsInit;

    /// <summary>
    /// The explicit implementation gives IScene this component's GameObject.
    /// </summary>
    GameObject IScene.gameObject { get { return base.gameObject; } }

    public FriendSceneContext context { get { return mContext; } }
    public bool isLoad { get { return mIsLoad; } }
    public FriendInfoManager friendInfoManager { get { return FriendInfoManager; } }

    public void SetContext(FriendSceneContext context)
    {
        mContext = context;

        // The counts are copied so that dialogs can adjust them locally, as FriendDenialDialog
        // does with approvalCount.
        friendInfoManager.friendCount = context.friendList.friend_count;
        friendInfoManager.friendLimit = context.friendList.friend_limit;
        // A missing wait list counts as zero, as in Update below.
        friendInfoManager.approvalCount = context.friendList.approval_wait_list == null ? 0 : context.friendList.approval_wait_list.Count;
    }

    public IEnumerator Init()
    {
        SoundManager.Play(SystemVoiceID.v_001_011_001);

        // FriendApprovalScene, FriendListScene and FriendPendingScene wait on this flag in Update
        // before building banners.
        mIsLoad = true;
        CommonUI.BackButton.AddCallback(OnTapBack);

        yield break;
    }
    public IEnumerator Unload() 
    { 
        yield break; 
    }
    public IEnumerator Dispose()
    {
        yield break;
    }

    public void OnTapFriendList()
    {
        SoundManager.Play(SoundID.SE_0002);
        // Hiding transform.root hides the whole hierarchy this scene sits in. The sub-screen stays
        // visible only if it lives under a different root.
        FriendListScene.Open(
            () => transform.root.gameObject.SetActive(false),
            () => transform.root.gameObject.SetActive(true)
        );
    }

    public void OnTapFriendSearch()
    {
        SoundManager.Play(SoundID.SE_0002);
        FriendSearchScene.Open(
            () => transform.root.gameObject.SetActive(false),
            () => transform.root.gameObject.SetActive(true)
        );
    }

    public void OnFriendApproval()
    {
        SoundManager.Play(SoundID.SE_0002);
        FriendApprovalScene.Open(
            () => transform.root.gameObject.SetActive(false),
            () => transform.root.gameObject.SetActive(true)
        );
    }

    public void OnFriendPending()
    {
        SoundManager.Play(SoundID.SE_0002);
        FriendPendingScene.Open(
            () => transform.root.gameObject.SetActive(false),
            () => transform.root.gameObject.SetActive(true)
        );
    }

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);
        SceneManager.ChangeScene("MypageScene", new MypageSceneContext(), false);
    }

    private void OnEnable()
    {
        // Re-syncs the badge each time the scene is shown again, such as after a sub-screen's
        // close callback reactivates the root.
        SetFrindBadge();
    }
    private void Update()
    {
        // Runs once, on the first frame after SetContext has supplied a context with a friend
        // list.
        if (mIsInit || mContext == null || mContext.friendList == null) return;

        if(mContext.friendList.approval_wait_list == null)
        {
            CommonUI.Instance.Footer.UpdateFriendApprovingCount(0);
        }
        else
        {
            CommonUI.Instance.Footer.UpdateFriendApprovingCount(mContext.friendList.approval_wait_list.Count);
        }
        SetFrindBadge();
        mIsInit = true;
    }

    private void SetFrindBadge()
    {
        // activeSelf reads the footer badge's own flag, ignoring its parents. The label text is
        // copied only while that badge is shown.
        FriendBadge.SetActive(CommonUI.Instance.Footer.FriendBadge.activeSelf);
        if(CommonUI.Instance.Footer.FriendBadge.activeSelf)
        {
            FriendBadgeLabel.text = CommonUI.Instance.Footer.FriendBadgeLabel.text;
        }
    }
}
