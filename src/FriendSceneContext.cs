/*
 * Loads the friend list before the friend scene starts. PreLoad calls the friend-list API, yields
 * each frame until it completes, and throws any error to whatever runs the coroutine. friendList
 * stays null until the call succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.GetFriendList;

public class FriendSceneContext : ISceneContext
{
    WebAPI.Gen.GetFriendList.GetFriendListResponse mFriendList;

    public GetFriendListResponse friendList { get { return mFriendList; } }

    public IEnumerator PreLoad()
    {
        var generator = new WebAPI.Gen.GetFriendList();
        generator.Call();
        while (!generator.isDone) yield return null;
        if (generator.error != null) throw generator.error;

        mFriendList = generator.result;
    }
}
