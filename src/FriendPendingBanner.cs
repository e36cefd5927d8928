/*
 * Adds a withdrawal action to a banner. A tap opens a FriendWithdrawalDialog and passes it this
 * object's FriendBanner, which Awake caches and RequireComponent guarantees is present.
 */
using UnityEngine;

[RequireComponent(typeof(FriendBanner))]
public class FriendPendingBanner : MonoBehaviour 
{
    [SerializeField]
    private GameObject FriendWithdrawalDialog;
    FriendBanner mFriendBanner;

    public void OnTapRelease()
    {
        FriendWithdrawalDialog dialog = CommonUI.OpenDialog(FriendWithdrawalDialog).GetComponent<FriendWithdrawalDialog>();
        dialog.Init(mFriendBanner);
        SoundManager.Play(SoundID.SE_0002);
    }

    private void Awake()
    {
        mFriendBanner = GetComponent<FriendBanner>();
    }
}
