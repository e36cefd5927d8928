/*
 * Runs the screen of friend requests this player has sent. Open saves the callbacks in static
 * fields, registers a back-button handler whose Dispose joins the close callback, and asks
 * ShopMenuBase to show the screen. Update builds the banners once FriendScene has loaded. OnEnable
 * refreshes the numbers and rebuilds from a stored pending reply, which it then clears.
 */
using UnityEngine;

public class FriendPendingScene : MonoBehaviour
{
    [SerializeField]
    FriendBannerManager FriendBannerManager;

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static FriendPendingScene mScene;

    private FriendScene mFriendScene;
    private bool mIsInit = false;

    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        var dispose = CommonUI.BackButton.AddCallback(() =>
        {
            FindObjectOfType<FriendPendingScene>().OnClose();
        });

        mOnClose += dispose.Dispose;
        ShopMenuBase.Init<FriendPendingScene>(mOnOpen, mScene, "FriendPendingScene");
    }

    public void OnClose()
    {
        SoundManager.Play(SoundID.SE_0003);
        ShopMenuBase.Close<FriendPendingScene>(ref mScene, gameObject, mOnClose);
    }

    private void Awake()
    {
        mFriendScene = GameObject.Find("FriendScene").GetComponent<FriendScene>();

        ShopMenuBase.Open(mOnOpen);
    }

    private void Update()
    {
        // isLoad turns true in FriendScene.Init; until then the check repeats each frame.
        if (!mFriendScene.isLoad) return;

        if (mIsInit) return;

        FriendBannerManager.SetFriendPendingBanner(mFriendScene.context.friendList, mFriendScene.friendInfoManager);
        mIsInit = true;
    }

    private void OnEnable()
    {
        // The numbers are refreshed only once banners exist, which skips the first activation
        // before Update has run.
        if (mIsInit == true)
        {
            FriendBannerManager.SetFriendNumberValue();
        }

        // Without a stored reply, the current banners stay. With one, it replaces them and is
        // cleared, so it is applied only once.
        if (mFriendScene.friendInfoManager.friendPending == null) return;

        FriendBannerManager.SetFriendPendingBanner(mFriendScene.friendInfoManager.friendPending, mFriendScene.friendInfoManager);
        mFriendScene.friendInfoManager.friendPending = null;
        mIsInit = true;
    }
}
