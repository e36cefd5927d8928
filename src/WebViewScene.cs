using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityWebView;

/// <summary>
/// A web page (help, terms, notices) shown over the current screen by the web view plug-in, in
/// the additive scene "WebViewScene". The page stays until its close button or the back key
/// closes it; the scene is kept, hidden, for the next page.
/// </summary>
public class WebViewScene : MonoBehaviour
{
	private static WebViewScene instance;

	private WebViewObject mWebView;

	/// <summary>
	/// Shows the page at url. onOpen runs once it is shown and onClose once it is closed;
	/// onError runs instead of both when the page could not be opened (without it the error goes
	/// to SceneManager.ErrorHandler).
	/// </summary>
	public static void Open(string url, Action onOpen = null, Action onClose = null, Action onError = null)
	{
		Observable.FromCoroutine(() => OpenRoutine(url, onOpen, onClose))
			.Subscribe(_ => { }, ex =>
			{
				if (onError != null)
				{
					Debug.LogWarning(ex);
					onError();
				}
				else
				{
					SceneManager.ErrorHandler(ex);
				}
			});
	}

	/// <summary>
	/// Goes to the screen that a banner links to: linkId names the scene, and for the quest
	/// screen param is the area to show (null for none).
	/// </summary>
	public static void ChangeScene(string linkId, string param)
	{
		switch (linkId)
		{
			case "MypageScene":
				SceneManager.ChangeScene<MypageSceneContext>(linkId, new MypageSceneContext());
				break;
			case "QuestScene":
				var questContext = string.IsNullOrEmpty(param) ? new QuestSceneContext() : new QuestSceneContext(int.Parse(param));
				SceneManager.ChangeScene<QuestSceneContext>(linkId, questContext, true);
				break;
			case "GashaScene":
				SceneManager.ChangeScene<GashaSceneContext>(linkId, new GashaSceneContext());
				break;
			case "ShopScene":
				SceneManager.ChangeScene<ShopSceneContext>(linkId, new ShopSceneContext());
				break;
			case "FriendScene":
				SceneManager.ChangeScene<FriendSceneContext>(linkId, new FriendSceneContext());
				break;
			default:
				SceneManager.ChangeScene(linkId);
				break;
		}
	}

	private static IEnumerator OpenRoutine(string url, Action onOpen, Action onClose)
	{
		using (CommonUI.UILock())
		{
			if (instance == null)
			{
				yield return Application.LoadLevelAdditiveAsync("WebViewScene");
				// Awake of the loaded scene sets the instance, which may come a frame after the load.
				while (instance == null)
				{
					yield return null;
				}
				yield return AtlasController.SetupAtlases(instance.transform).StartAsCoroutine();
			}
		}

		var scene = instance;
		scene.gameObject.SetActive(true);
		scene.Show(url);
		var backToken = CommonUI.BackButton.AddCallback(scene.OnTapClose);
		if (onOpen != null)
		{
			onOpen();
		}

		// A level load that destroys the scene also ends the page.
		while (scene != null && scene.gameObject.activeSelf)
		{
			yield return null;
		}

		backToken.Dispose();
		if (onClose != null)
		{
			onClose();
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Show(string url)
	{
		if (mWebView == null)
		{
			mWebView = gameObject.AddComponent<WebViewObject>();
			mWebView.Init(null);
		}
		mWebView.LoadURL(url);
		mWebView.SetVisibility(true);
	}

	public void OnTapClose()
	{
		SoundManager.Play(SoundID.SE_0003);
		// The plug-in draws over the screen, so the page is hidden before the scene.
		mWebView.SetVisibility(false);
		gameObject.SetActive(false);
	}
}
