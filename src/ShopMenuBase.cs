using System;
using System.Collections;
using UniRx;
using UnityEngine;

/// <summary>
/// The pop-up screens of the shop, friend and quest menus (stone purchase, stamina recovery, age
/// confirmation, friend lists, support selection, ...). Each is an additive scene whose behaviour
/// keeps its callbacks in static fields: Init loads the scene, the scene's Awake calls Open, and
/// Close unloads it.
/// </summary>
public static class ShopMenuBase
{
	/// <summary>
	/// Shows the screen: a loaded one (scene not null) is shown again, otherwise the scene
	/// sceneName is loaded and its Awake calls Open.
	/// </summary>
	public static void Init<T>(Action onOpen, T scene, string sceneName) where T : MonoBehaviour
	{
		if (scene != null)
		{
			scene.gameObject.SetActive(true);
			Open(onOpen);
			return;
		}

		Observable.FromCoroutine(() => LoadRoutine<T>(sceneName))
			.Subscribe(_ => { }, ex => SceneManager.ErrorHandler(ex));
	}

	private static IEnumerator LoadRoutine<T>(string sceneName) where T : MonoBehaviour
	{
		using (CommonUI.UILock())
		{
			yield return Application.LoadLevelAdditiveAsync(sceneName);

			var loaded = UnityEngine.Object.FindObjectOfType<T>();
			if (loaded != null)
			{
				yield return AtlasController.SetupAtlases(loaded.transform.root).StartAsCoroutine();
			}
		}
	}

	/// <summary>
	/// Called by the screen when it wakes.
	/// </summary>
	public static void Open(Action onOpen)
	{
		if (onOpen != null)
		{
			onOpen();
		}
	}

	/// <summary>
	/// Forgets the screen whose behaviour is on go, runs onClose and unloads the screen: as the
	/// engine destroys at the end of the frame, onClose still reads the screen's choice.
	/// </summary>
	public static void Close<T>(ref T scene, GameObject go, Action onClose) where T : MonoBehaviour
	{
		scene = null;
		var root = go.transform.root.gameObject;

		if (onClose != null)
		{
			onClose();
		}
		UnityEngine.Object.Destroy(root);
	}
}
