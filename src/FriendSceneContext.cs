using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.GetFriendList;

/// <summary>
/// Context that fetches the friend list before the friend scene loads.
/// </summary>
public class FriendSceneContext : ISceneContext
{
    WebAPI.Gen.GetFriendList.GetFriendListResponse mFriendList;

    public GetFriendListResponse friendList { get { return mFriendList; } }

    public IEnumerator PreLoad()
    {
        var generator = new WebAPI.Gen.GetFriendList();
        generator.Call();
        while (!generator.isDone) yield return null;

        // Stored without an error check, so on failure the list is whatever the generator leaves
        // in its result.
        mFriendList = generator.result;
    }
}
