/*
 * Downloads every initial asset bundle not yet cached, four at a time, while updating a progress
 * bar, then initializes atlases and shows the OK button. Init starts the download in the
 * background and returns at once. Failures of single bundles are logged and skipped, while an
 * atlas failure goes to the scene error handler. The screen is kept awake and the header and
 * footer stay hidden until Dispose restores them. OK leads to the title scene, or, before the
 * prologue is finished, records the download step and goes to the key visual scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public partial class InitialDownloadScene : MonoBehaviour, IScene<InitialDownloadSceneContext>
{
	public UIWidget[] Backgrounds;
	public UIButton TapScreen;
	public Transform ProgressUI;
	public UISprite ProgressBar;
	public UILabel ProgressLabel;
	public UILabel CountLabel;
	public UILabel NoticeTextLabel;
	public UILabel StoryLabel;
	public UIButton OKButton;
	private Subject<Unit> onTapScreen = new Subject<Unit>();

	public void SetContext(InitialDownloadSceneContext context)
	{
	}

	public IEnumerator Init()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);
		SoundManager.Play(SoundID.BGM_0001);
		EventDelegate.Set(TapScreen.onClick, () => onTapScreen.OnNext(Unit.Default));
		EventDelegate.Set(OKButton.onClick, OnTapOK);
		ProgressUI.gameObject.SetActive(true);
		OKButton.gameObject.SetActive(false);
		this.NoticeTextLabel.gameObject.SetActive(false);
		this.NoticeTextLabel.text = "通信状況により、時間がかかる場合があります。";
		// The coroutine runs as an observable, so the success callback fires once after it
		// completes, and any exception thrown inside it reaches the error callback.
		LoadRoutine()
			.ToObservable()
			.Subscribe(
			_ =>
			{
				ProgressUI.gameObject.SetActive(false);
				OKButton.gameObject.SetActive(true);
				NoticeTextLabel.text = "データのダウンロードが完了しました。";
			},
			ex =>
			{
				SceneManager.ErrorHandler(ex);
			}
			);
		StartCoroutine(UpdateStoryTextRoutine());
		yield break;
	}

	private IEnumerator LoadRoutine()
	{
		// キャッシュ済み以外で、アセットバンドルの対象になっているものだけ(一度リストにして欠けが出ないか調査)
		var manifest = AssetConf.GetInitialDownloadAssets()
			.Select(x => new AssetProfile(x))
			.Where(x => x.IsBundledResource && !x.IsCached)
			.Select(x => x.BundleKey)
			.Distinct()
			.Select(x => new AssetProfile(x))
			.ToList();

		// Progress per bundle key runs from 0 to 1 and is written by each bundle's load routine.
		var progressTable = manifest.ToDictionary(x => x.BundleKey, _ => 0f);

		var loadStreamList = manifest.Select(profile =>
		{
			// CatchIgnore logs a bundle's failure and ends its stream as completed, so one bad
			// bundle does not stop the queue or the overall task.
			return LoadBundleRoutine(profile, x => progressTable[profile.BundleKey] = x)
				.ToObservable()
				.CatchIgnore((System.Exception e) => Debug.LogWarning(e));
		});
		if (manifest.Count > 0)
		{
			this.NoticeTextLabel.gameObject.SetActive(true);
		}
		var queue = new Queue<IObservable<Unit>>(loadStreamList);
		// 4本並列でキューが空になるまで順番にダウンロードする
		var task =
			Observable.Repeat(Unit.Default, 4)
			.Select(_ =>
			{
				// Each of the four workers pulls the next stream only after the previous one
				// completes, so at most four downloads run at once. A worker completes when it
				// finds the queue empty.
				var subject = new Subject<Unit>();
				System.Action next = null;
				next = () =>
				{
					if (queue.Count == 0)
					{
						subject.OnCompleted();
					}
					else
					{
						var stream = queue.Dequeue();
						stream.Subscribe(subject.OnNext, subject.OnError, next);
					}
				};
				next();
				return subject.AsObservable();
			})
			.Merge()
			.ToLazyTask();
		task.Start();
		while (task.Status == UniRx.LazyTask.TaskStatus.Running)
		{
			// プログレスバー表示
			float progress = progressTable.Sum(x => x.Value) / progressTable.Count;
			int completeCount = progressTable.Count(x => x.Value >= 1.0f);
			ProgressBar.fillAmount = progress;
			ProgressLabel.text = string.Format("{0:0.00}％", progress * 100);
			CountLabel.text = string.Format("{0}/{1}", completeCount, progressTable.Count);
			yield return null;
		}
		ProgressBar.fillAmount = 1.0f;
		ProgressLabel.text = string.Format("{0:0.00}％", 100);
		CountLabel.gameObject.SetActive(false);
		var initAtlasesTask = AtlasInfo.InitAtlases().ToLazyTask();
		yield return initAtlasesTask.Start();
		if (initAtlasesTask.Exception != null)
		{
			throw initAtlasesTask.Exception;
		}
	}

	private IEnumerator LoadBundleRoutine(AssetProfile profile, System.Action<float> progress)
	{
		Debug.Log("Load " + profile.BundleKey);
		var crc = profile.GetCRC().ToLazyTask();
		yield return crc.Start();
		if (crc.Exception != null)
		{
			throw crc.Exception;
		}

		// A CRC of 0 means none was found, so the bundle is logged, marked complete and skipped.
		if (crc.Result == 0)
		{
			Debug.LogError(string.Format("AssetBundle CRC NotFound : {0}", profile.BundleKey));
			progress(1f);
			yield break;
		}
		yield return new WaitForSeconds(.5f);
		using (var req = WWW.LoadFromCacheOrDownload(profile.AssetBundleURL,
			profile.Version, AssetConf.CheckCRC ? crc.Result : 0))
		{
			while (!req.isDone)
			{
				progress(req.progress);
				yield return null;
			}
			// Progress is set to 1 before the error check, so a failed bundle still counts as
			// finished on the bar.
			progress(1f);
			if (!string.IsNullOrEmpty(req.error))
				throw new WWWErrorException(req);
			//ロードしたキャッシュデータを保持しないように
			req.assetBundle.Unload(true);
		}
		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.Footer.gameObject.SetActive(true);
		yield break;
	}

	public void OnTapOK()
	{
		SoundManager.Play(SoundID.SE_0002);
		//プロローグ(旧:キーストーリー)が終わっていればタイトルへ
		if (TutorialController.IsFinished(TutorialFlag.Prologue))
		{
			SceneManager.ChangeScene("TitleScene");
			return;
		}

		//その他はキービジュアルへ
		var loading = CommonUI.ShowLoadingIndicator(false);
		TutorialController.SendFinishFlag(TutorialFlag.Download)
			.Finally(() => loading.Dispose())
			.Subscribe(
			_ =>
			{
				SceneManager.ChangeScene("KeyvisualTitleScene");
			},
			ex =>
			{
				SceneManager.ErrorHandler(ex);
			}
		);
	}
}
