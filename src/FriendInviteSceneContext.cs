/*
 * Fetches the invite status before the scene opens: it calls the API, yields each frame until it
 * finishes, rethrows any error and keeps the response.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendInviteSceneContext : ISceneContext {
	public WebAPI.Gen.GetInviteStatus.GetInviteStatusResponse getInviteStatusResponse;

	public IEnumerator PreLoad() {
		var api = new WebAPI.Gen.GetInviteStatus();
		api.Call();
		while(!api.isDone) { yield return null; }
		if(api.error != null) {
			throw api.error;
		}
		getInviteStatusResponse = api.result;
	}
}
