/*
 * Loads what the present box scene needs: the user's present box from the server, then every icon
 * that response refers to. PreLoad is a coroutine that polls each frame and rethrows any request
 * or load error.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using WebAPI.Gen;

public class PresentBoxSceneeContext : ISceneContext
{
	public GetUserPresentBox.GetUserPresentBoxResponse getUserPresentBoxResponse;

	public AssetLoader assets { get; set; }

	public IEnumerator PreLoad()
	{
		GetUserPresentBox getUserPresentBox = new GetUserPresentBox();
		getUserPresentBox.Call();
		while (!getUserPresentBox.isDone)
		{
			yield return null;
		}
		if (getUserPresentBox.error != null)
		{
			throw getUserPresentBox.error;
		}
		// Must be stored before the icon path lists are built, since all three are derived from
		// this response.
		getUserPresentBoxResponse = getUserPresentBox.result;
		assets = new AssetLoader();
		assets.Add(PresentBoxScene.GetIconPaths(getUserPresentBoxResponse).ToArray());
		assets.Add(PresentBoxScene.GetItemIconPaths(getUserPresentBoxResponse).ToArray());
		assets.Add(PresentBoxScene.GetCategoryIconPaths(getUserPresentBoxResponse).ToArray());
		assets.Load();
		while (!assets.isDone)
		{
			yield return null;
		}
		if (assets.error != null)
		{
			throw assets.error;
		}
	}
}
