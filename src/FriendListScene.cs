/*
 * Runs the friend-list screen. Open saves the callbacks in static fields, registers a back-button
 * handler and asks ShopMenuBase to show the screen. Update builds the list once FriendScene has
 * loaded. OnEnable rebuilds the list from a reply stored in FriendInfoManager and clears that
 * reply, so it is used only once.
 */
using UnityEngine;

public class FriendListScene : MonoBehaviour
{
    [SerializeField]
    FriendBannerManager FriendBannerManager;

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static FriendListScene mScene;

    private FriendScene mFriendScene;
    private bool mIsInit;

    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        var dispose = CommonUI.BackButton.AddCallback(() =>
        {
            // The screen is found at tap time, because Open runs before any instance exists.
            FindObjectOfType<FriendListScene>().OnClose();
        });

        mOnClose += dispose.Dispose;
        ShopMenuBase.Init<FriendListScene>(mOnOpen, mScene, "FriendListScene");
    }

    public void OnClose()
    {
        SoundManager.Play(SoundID.SE_0003);
        ShopMenuBase.Close<FriendListScene>(ref mScene, gameObject, mOnClose);
    }

    private void Awake()
    {
        mFriendScene = GameObject.Find("FriendScene").GetComponent<FriendScene>();

        ShopMenuBase.Open(mOnOpen);
    }

    private void Update()
    {
        if (!mFriendScene.isLoad) return;

        if (mIsInit) return;
        FriendBannerManager.SetFriendListBanner(mFriendScene.context.friendList, mFriendScene.friendInfoManager);
        mIsInit = true;
    }

    // ダイアログから表示されるとき
    private void OnEnable()
    {
        // OnEnable runs after Awake, so mFriendScene is already set. Without a stored reply, the
        // existing banners are kept.
        if (mFriendScene.friendInfoManager.friendList == null) return;

        FriendBannerManager.SetFriendListBanner(mFriendScene.friendInfoManager.friendList, mFriendScene.friendInfoManager);
        mFriendScene.friendInfoManager.friendList = null;
        // Marks the list as built, so Update does not rebuild it from the older context data.
        mIsInit = true;
    }
}
