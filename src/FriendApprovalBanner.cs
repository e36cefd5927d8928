/*
 * Handles the approve and deny taps on a friend banner. Each tap plays a sound, opens its dialog
 * prefab through CommonUI and passes that dialog the FriendBanner on this object. RequireComponent
 * guarantees that component exists, and Awake caches it before any tap.
 */
using AdvUnityPlugin.Safety;
using Data.Gen;
using UnityEngine;
using static WebAPI.Gen.GetFriendList;

/// <summary>フレンド承認バナー</summary>
[RequireComponent(typeof(FriendBanner))]
public class FriendApprovalBanner : MonoBehaviour
{
	[SerializeField]
	GameObject FriendApprovalDialog;

	[SerializeField]
	GameObject FriendDenialDialog;

	private FriendBanner mFriendBanner;
	
	public void OnTapApproval()
	{
		SoundManager.Play(SoundID.SE_0002);

		FriendApprovalDialog script = CommonUI.OpenDialog(FriendApprovalDialog, null).GetComponent<FriendApprovalDialog>();
		script.Init(mFriendBanner);
	}

	public void OnTapDenial()
	{
		SoundManager.Play(SoundID.SE_0002);
		
		FriendDenialDialog script = CommonUI.OpenDialog(FriendDenialDialog, null).GetComponent<FriendDenialDialog>();
		script.Init(mFriendBanner);
	}

	void Awake()
	{
		mFriendBanner = GetComponent<FriendBanner>();
	}
}
