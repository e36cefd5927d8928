/*
 * Holds friend-screen state shared between FriendScene, the sub-screens and the dialogs. The
 * friend count, the limit and the number of waiting requests are seeded by FriendScene.SetContext.
 * Two stored replies are read once by FriendListScene and FriendPendingScene on re-enable, which
 * then set them back to null.
 */
using UnityEngine;
using static WebAPI.Gen.GetFriendList;


public class FriendInfoManager : MonoBehaviour
{
    private int mFriendLimit;
    private int mFriendCount;
    private int mFriendApproval;
    private WebAPI.Gen.FriendManager.FriendManagerResponse mFriendList;
    private WebAPI.Gen.FriendManager.FriendManagerResponse mFriendPending;

    public int friendLimit
    {
        get { return mFriendLimit; }
        set { mFriendLimit = value; }
    }
    public int friendCount
    {
        get { return mFriendCount; }
        set { mFriendCount = value; }
    }
    public int approvalCount
    {
        get { return mFriendApproval; }
        set { mFriendApproval = value; }
    }
    public WebAPI.Gen.FriendManager.FriendManagerResponse friendList
    {
        get { return mFriendList; }
        set { mFriendList = value; }
    }
    public WebAPI.Gen.FriendManager.FriendManagerResponse friendPending
    {
        get { return mFriendPending; }
        set { mFriendPending = value; }
    }
}
