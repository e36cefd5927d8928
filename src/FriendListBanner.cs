/*
 * Adds a release action to a friend banner. A tap opens a FriendReleaseDialog and passes it this
 * object's FriendBanner, which Awake caches and RequireComponent guarantees is present.
 */
using UnityEngine;

[RequireComponent(typeof(FriendBanner))]
public class FriendListBanner : MonoBehaviour
{
    [SerializeField]
    private GameObject FriendReleaseDialog;
    FriendBanner mFriendBanner;

    public void OnTapRelease()
    {
        var dialog = CommonUI.OpenDialog(FriendReleaseDialog).GetComponent<FriendReleaseDialog>();
        dialog.Init(mFriendBanner);
        SoundManager.Play(SoundID.SE_0002);
    }

    private void Awake()
    {
        mFriendBanner = GetComponent<FriendBanner>();
    }
}
