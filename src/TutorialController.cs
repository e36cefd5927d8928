/*
 * Drives the tutorial from a per-player progress string, where the character at index flag−1
 * stands for one TutorialFlag and '0' means not yet done. The string decides whether a step is
 * finished and which step comes next. Completion is sent to the server, and the returned string
 * replaces the local copy. SendToInProgressScene routes to the scene for the current step. The UI
 * helpers (navi dialogs, slideshows, guide icons) first get the TutorialScene through GetScene,
 * which loads it additively if needed, and take their prefabs from it. The static subject links
 * WaitFor and Trigger so a step can wait on a named event raised elsewhere.
 */
using System;
using System.Collections;
using UniLinq;
using UniRx;
using UnityEngine;
using WebAPI.Gen;

/// <summary>
/// tutorial utility methods
/// </summary>
public static class TutorialController
{
	// ==========================================================================================================

	private static readonly Subject<string> WaitingTriggerSubject = new Subject<string>();

	// ==========================================================================================================

	/// <summary>
	/// チュートリアル中ならTutorialSceneを返す
	/// ただしローカルシーンのテストがTutorialシーンから実行されたときなどは取得出来ないことがあるためnullで返る
	/// </summary>
	private static IObservable<TutorialScene> GetScene()
	{
		// Fast path: the scene is already present, so it is emitted at once without loading.
		if (TutorialScene.Instance != null)
		{
			return Observable.Return(TutorialScene.Instance);
		}

		// Otherwise the loading routine runs first and Instance is read only after it has
		// finished.
		return Observable.ToObservable(GetSceneRoutine())
			.Select(_ => TutorialScene.Instance);
	}

	/// <summary>
	/// チュートリアルシーンを取得する
	/// </summary>
	private static IEnumerator GetSceneRoutine()
	{
		// Input stays locked for the whole load, atlas setup included, and the lock is released
		// when the using block exits.
		using ( CommonUI.UILock() )
		{
			yield return Application.LoadLevelAdditiveAsync("TutorialScene");
			// Instance can appear a frame or more after the additive load reports done, so this
			// polls once per frame.
			while ( TutorialScene.Instance == null )
			{
				yield return null;
			}

			// Atlases are set up before any caller receives the scene and instantiates its
			// prefabs.
			yield return AtlasController.SetupAtlases(TutorialScene.Instance.transform).StartAsCoroutine();
		}
	}

	/// <summary>
	/// 指定の数字のチュートリアルがすでに完了しているかどうか
	/// </summary>
	public static bool IsFinished(TutorialFlag flag)
	{
		// TutorialFlag starts at 1, the status string index starts at 0.
		int index = (int)flag - 1;

		// A missing status, an empty string or a flag past the end counts as unfinished; e.g.
		// status "110" with flag 4 gives index 3, and 3 >= length 3, so the result is false.
		if ( PlayerData.Status == null || string.IsNullOrEmpty(PlayerData.Status.TutorialStatus) || PlayerData.Status.TutorialStatus.Length <= index )
		{
			return false;
		}
		char tutorialStatus = PlayerData.Status.TutorialStatus[index];

		// Any character other than '0' counts as finished; with "110", flag 2 reads '1' (true) and
		// flag 3 reads '0' (false).
		return tutorialStatus != '0';
	}

	/// <summary>
	/// 指定の数字のチュートリアルを完了としてサーバに送信する
	/// </summary>
	public static IObservable<Unit> SendFinishFlag(TutorialFlag flag)
	{
		// Deferred so the finished check and the request happen at subscription time rather than
		// when the observable is built.
		return Observable.Defer(() =>
		{
			// An already-finished flag completes immediately, with no loading indicator and no
			// server call.
			if ( IsFinished(flag) )
			{
				return Observable.Return(Unit.Default);
			}

			var loadLock = CommonUI.ShowLoadingIndicator();

			var api = new UpdateTutorialStatus((int)flag);
			api.Call();
			return api.ToObservable()
				.Do(response =>
				{
					// The server's whole status string replaces the local one, so IsFinished and
					// GetInProgressFlag see the update.
					PlayerData.Status.TutorialStatus = response.tutorial_status;
				})
				.Finally(() =>
				{
					// Hides the indicator on success, error or unsubscribe.
					loadLock.Dispose();
				})
				.Select(_ => Unit.Default);
		});
	}

	/// <summary>
	/// 進行状況から次に進むべきフラグを割り出す
	/// </summary>
	public static TutorialFlag GetInProgressFlag()
	{
		// With no status this stays 0, so the result is flag 1.
		int firstZeroIndex = 0;
		if ( PlayerData.Status != null && !string.IsNullOrEmpty(PlayerData.Status.TutorialStatus) )
		{
			var flagIndex = PlayerData.Status.TutorialStatus.IndexOf('0');
			if ( flagIndex < 0 )
			{
				// No '0' means every listed step is done, so the next flag is one past the end;
				// "111" gives 3, then flag 4.
				firstZeroIndex = PlayerData.Status.TutorialStatus.Length;
			}
			else
			{
				firstZeroIndex = flagIndex;
			}
		}
		// Converts the 0-based index back to the 1-based flag; "1101" finds '0' at 2 and gives
		// flag 3.
		TutorialFlag tfel = (TutorialFlag)(firstZeroIndex + 1);
		return tfel;
	}

	/// <summary>
	/// チュートリアル進行情報から、次に行われるべきシーンに行かせるように遷移命令する
	/// </summary>
	public static void SendToInProgressScene()
	{
		var inprogressFlag = GetInProgressFlag();
		Debug.Log("Tutorial SendTpInProgressScene: " + inprogressFlag);

		// Several flags share a destination; only the battle scene is entered with true as the
		// last argument.
		switch ( inprogressFlag )
		{
			case TutorialFlag.Download:
				SceneManager.ChangeScene<InitialDownloadSceneContext>("InitialDownloadScene", new InitialDownloadSceneContext(), false);
				break;

			case TutorialFlag.RegisterName:
				SceneManager.ChangeScene<InitialDownloadSceneContext>("InitialDownloadScene", new InitialDownloadSceneContext(), false);
				break;

			case TutorialFlag.Prologue:
				SceneManager.ChangeScene<InitialDownloadSceneContext>("InitialDownloadScene", new InitialDownloadSceneContext(), false);
				break;

			case TutorialFlag.SelectQuest1:
				SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), false);
				break;

			case TutorialFlag.PrologueQuest1:
				SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(), true);
				break;

			case TutorialFlag.BattleQuest1:
				SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(), true);
				break;

			case TutorialFlag.EpilogueQuest1:
				SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(), true);
				break;

			case TutorialFlag.NavigateGasha:
				SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), false);
				break;

			case TutorialFlag.DrawGasha:
				SceneManager.ChangeScene<GashaSceneContext>("GashaScene", new GashaSceneContext(), false);
				break;

			case TutorialFlag.NavigatePartyEdit:
				SceneManager.ChangeScene<GashaSceneContext>("GashaScene", new GashaSceneContext(), false);
				break;

			case TutorialFlag.PartyEdit:
				SceneManager.ChangeScene<CharacterMenuSceneContext>("CharacterMenuScene", new CharacterMenuSceneContext(null), false);
				break;

			case TutorialFlag.SelectQuest2:
				SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), false);
				break;

			case TutorialFlag.PrologueQuest2:
				SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(), true);
				break;

			case TutorialFlag.BattleQuest2:
				SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(), true);
				break;

			case TutorialFlag.EpilogueQuest2:
				SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(), true);
				break;

			case TutorialFlag.NavigateMedalGasha:
				SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), false);
				break;

			case TutorialFlag.DrawMedalGasha:
				SceneManager.ChangeScene<GashaSceneContext>("GashaScene", new GashaSceneContext(), false);
				break;

			case TutorialFlag.EndComment:
				SceneManager.ChangeScene<GashaSceneContext>("GashaScene", new GashaSceneContext(), false);
				break;

			default:
				// Any flag without a case is logged and sends the player to MypageScene.
				Debug.LogError(string.Format("Invalid TutorialStatus={0}, {1}", PlayerData.Status.TutorialStatus, inprogressFlag));
				SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
				break;
		}
	}


	/// <summary>
	/// ナビキャラのセリフメッセージを表示し、閉じられるまで待機する
	/// </summary>
	public static IObservable<Unit> ShowNaviMessage(string message, bool showShinoa = false, bool showGuren = false, bool isCover = true)
	{
		// The observable completes when the player closes the dialog.
		return ShowNaviMessageCore(message, showShinoa, showGuren, isCover).ToObservable();
	}

	private static IEnumerator ShowNaviMessageCore(string message, bool showShinoa, bool showGuren, bool isCover)
	{
		// Waits for the scene, and rethrows a load failure so the returned observable errors.
		var sceneTask = GetScene().ToLazyTask();
		yield return sceneTask.Start();
		if ( sceneTask.Exception != null ) throw sceneTask.Exception;
		var scene = sceneTask.Result;

		bool closed = false;
		// The close callback sets closed, which ends the wait loop below.
		var naviDialog = CommonUI.OpenDialog(scene.NaviDialogPrefab.gameObject, () => closed = true, isCover).GetComponent<TutorialNaviDialog>();
		naviDialog.Text.text = message;
		naviDialog.Shinoa.gameObject.SetActive(showShinoa);
		naviDialog.Guren.gameObject.SetActive(showGuren);

		// ダイアログの画像表示が終わるまで入力禁止状態にしておく
		// アニメーションの長さを流用
		Observable.Return(Unit.Default)
			.Delay(TimeSpan.FromSeconds(0.3f), Scheduler.MainThreadIgnoreTimeScale)
			.Subscribe(_ =>
			{
				// The dialog may already be closed and destroyed when the 0.3 s delay fires, hence
				// the check.
				if ( naviDialog != null )
				{
					naviDialog.Lock.gameObject.SetActive(false);
				}
			});

		// An empty back-button callback is registered while the dialog is open and removed in the
		// finally block, whether the wait ends or the coroutine is stopped.
		var lockBack = CommonUI.BackButton.AddCallback(() =>
		{
		});
		
		try
		{
			while ( !closed )
			{
				yield return null;
			}
		}
		finally
		{
			lockBack.Dispose();
		}
	}

	/// <summary>
	/// 会話中のメッセージを表示する。不要になったらDisposeで削除する
	/// </summary>
	public static IDisposable ShowMiddleNaviMessage(string message, Action<TutorialNaviDialog> callback = null)
	{
		// One token both cancels a pending scene load and removes the dialog.
		var token = new CompositeDisposable();

		TutorialNaviDialog dialog = null;
		token.Add(GetScene()
			.Select(scene =>
			{
				// Added straight to the overlay rather than opened as a dialog, so it stays until
				// the token is disposed.
				dialog = CommonUI.Instance.Overlay.AddChild(scene.MiddleNaviDialogPrefab.gameObject).GetComponent<TutorialNaviDialog>();
				dialog.Text.text = message;
				return dialog;
			})
			.Subscribe(d => { if ( callback != null ) callback(d); }));

		// If the token is disposed before the scene arrives, dialog is still null and nothing is
		// destroyed.
		token.Add(Disposable.Create(() =>
		{
			if ( dialog != null )
			{
				UnityEngine.Object.Destroy(dialog.gameObject);
			}
		}));

		return token;
	}

	/// <summary>
	/// スライドショーを表示する。
	/// </summary>
	public static IObservable<Unit> ShowSlideShow(string slideshowID, int page)
	{
		// Expands to 1-based page IDs; ("intro", 3) gives intro_1, intro_2, intro_3.
		return ShowSlideShowCore(Enumerable.Range(0, page)
			.Select(x => string.Format("{0}_{1}", slideshowID, x + 1))
			.ToArray());
	}

	/// <summary>
	/// スライドショーを表示する。
	/// </summary>
	public static IObservable<Unit> ShowSlideShowCombine(string[] slideshowIDs, int[] pages)
	{
		// Entries in the longer array are ignored; ids {a,b} with pages {2,1,5} give a_1, a_2,
		// b_1.
		var minCount = Mathf.Min(slideshowIDs.Length, pages.Length);
		var nodes = Enumerable.Range(0, minCount).Select(x => new { id = slideshowIDs[x], page = pages[x] });
		var ids = nodes.SelectMany(node => Enumerable.Range(0, node.page).Select(x => string.Format("{0}_{1}", node.id, x + 1)));
		return ShowSlideShowCore(ids.ToArray());
	}

	/// <summary>
	/// スライドショーを表示する。
	/// </summary>
	private static IObservable<Unit> ShowSlideShowCore(params string[] slideshowIDs)
	{
		// Deferred so the loading indicator appears only on subscription; it is hidden once
		// loading ends.
		return Observable.Defer(() =>
			{
				var loadLock = CommonUI.ShowLoadingIndicator();
				// スライドショーを再生する準備を整える
				var load = GetScene()
					.SelectMany(scene =>
						{
							// Each ID maps to a resource path under Tutorial/Slide.
							var paths = slideshowIDs.Select(x => string.Format("Tutorial/Slide/{0}", x)).ToArray();

							// 画像のパスを決定する
							AssetLoader assets = new AssetLoader();
							assets.Add(paths);
							assets.Load();

							// Load errors are swallowed; if assets.error is set, the slideshow
							// receives an empty texture array instead of failing.
							return assets.ToObservable()
								// load中に例外が発生したらreturn Unit.Defaultで処理を続行したいので、ToYieldInstructionを直接使えない
								.Catch((Exception ex) => Observable.Return(Unit.Default))
								.Select(_ => (assets.error != null) ? new Texture[0] : paths.Select(x => assets.Get(x) as Texture).ToArray())
								.Finally(assets.Dispose)
								.Select(textures => new { scene, textures });
						})
					.Finally(loadLock.Dispose);
				return load;
			})
			.SelectMany(x =>
			{
				// スライドショーを再生する
				bool closed = false;
				// The close callback sets closed, which the per-frame check below watches.
				var slideDialog = CommonUI.OpenDialog(x.scene.SlideDialogPrefab.gameObject, () => closed = true);
				var slideShow = slideDialog.GetComponent<TutorialSlideDialog>();
				slideShow.StartSlideShow(x.textures);

				// Input stays locked from the start of the slideshow until the first frame that
				// sees it closed, or until unsubscription.
				var uiLock = CommonUI.UILock();

				return Observable.EveryUpdate()
					.SkipWhile(_ => !closed)	// スライドショーが終わるのを待つ
					.Take(1)
					.Finally(uiLock.Dispose)
					.Select(_ => Unit.Default);
			});
	}

	// ==========================================================================================================

	/// <summary>
	/// 誘導矢印アイコンを表示する。戻り値を削除すると消える
	/// </summary>
	public static IDisposable ShowGuideAllow(Vector3 position)
	{
		// Each of these wrappers only picks which scene prefab ShowGuideIcon places.
		return ShowGuideIcon(x => x.GuideArrow, position);
	}

	/// <summary>
	/// 誘導横フリックアイコンを表示する。戻り値を削除すると消える
	/// </summary>
	public static IDisposable ShowGuideFlickSide(Vector3 position)
	{
		return ShowGuideIcon(x => x.GuideFlickSide, position);
	}

	/// <summary>
	/// 誘導下フリックアイコンを表示する。戻り値を削除すると消える
	/// </summary>
	public static IDisposable ShowGuideFlickDown(Vector3 position)
	{
		return ShowGuideIcon(x => x.GuideFlickDown, position);
	}

	/// <summary>
	/// 誘導タップアイコンを表示する。戻り値を削除すると消える
	/// </summary>
	public static IDisposable ShowGuideTap(Vector3 position)
	{
		return ShowGuideIcon(x => x.GuideTap, position);
	}

	/// <summary>
	/// 誘導アイコンを表示する。戻り値を削除すると消える
	/// </summary>
	private static IDisposable ShowGuideIcon(Func<TutorialScene, GameObject> prefabAccessor, Vector3 position)
	{
		// The token is returned at once, so the caller can dispose it before the scene has loaded.
		var token = new SerialDisposable();

		GetScene().Subscribe(scene =>
			{
				// Skips creating an icon the caller has already discarded.
				if ( token.IsDisposed )
				{
					return;
				}

				var icon = CommonUI.Instance.Overlay.AddChild(prefabAccessor(scene));
				icon.transform.localPosition = position;
				// Disposing the token destroys the icon.
				token.Disposable = Disposable.Create(() =>
					{
						UnityEngine.Object.Destroy(icon);
					});
			});

		return token;
	}

	// ==========================================================================================================

	/// <summary>
	/// 誘導移動アイコンを表示する。戻り値を削除すると消える
	/// </summary>
	public static IDisposable ShowGuideMove(Vector3 from, Vector3 to)
	{
		var token = new SerialDisposable();

		GetScene().Subscribe(scene =>
			{
				if ( token.IsDisposed )
				{
					return;
				}

				var icon = CommonUI.Instance.Overlay.AddChild(scene.GuideMove);
				icon.transform.localPosition = from;
				// The tween loops from `from` to `to` every 2 seconds until the icon is destroyed.
				var tweener = icon.AddComponent<TweenPosition>();
				tweener.from = from;
				tweener.to = to;
				tweener.style = UITweener.Style.Loop;
				tweener.duration = 2.0f;
				token.Disposable = Disposable.Create(() =>
					{
						UnityEngine.Object.Destroy(icon);
					});
			});

		return token;
	}

	// ==========================================================================================================

	/// <summary>
	/// Triggerが呼ばれるまでキーを登録し待つ
	/// </summary>
	public static IObservable<Unit> WaitFor(string key)
	{
		// Only the first event with this key completes the wait, and other keys are ignored;
		// subscribe before the matching Trigger fires.
		return WaitingTriggerSubject
			.Where(x => x == key)
			.Take(1)
			.Select(_ => Unit.Default);
	}

	/// <summary>
	/// キーに対応する待機を解除する
	/// </summary>
	public static void Trigger(string key)
	{
		// Reaches every waiter currently subscribed for this key; with none, the key is dropped.
		WaitingTriggerSubject.OnNext(key);
	}
}
