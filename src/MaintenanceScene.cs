/*
 * Shows the maintenance screen. A web view sized to the View widget loads a maintenance page, and
 * the reconnect button polls the game status and returns to TitleScene once it reports 0. A
 * sleeping mark appears after 15 seconds without taps on Shinoa. Init turns off WebAPI retries and
 * version checks, and Dispose turns them back on.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using WebAPI;
using UnityWebView;
using UniRx;
using WebAPI.Gen;
using System.Collections.Generic;

public class MaintenanceScene : MonoBehaviour, IScene {
	public UIWidget View;
	public UIButton ReconnectButton;
	
	public UIWidget Shinoa;
	public Transform ZzzMark;
	public List<Transform> ZzzMarkChildren;
	
	private bool lockReconnect = false;
	private WebViewObject webview;

	public IEnumerator Init() {
		// ウェブアクセスエラーで最初のポップアップを表示させないために通信リトライを止める
		WebAPIController.forceDisableRetry = true;
		// ウェブアクセスエラーで最初のポップアップを表示させないためにバージョンチェックを止める
		WebAPIController.forceDisableVersionCheck = true;

		SoundManager.Play(SoundID.BGM_0003);

		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);
		this.OpenWebview();

		EventDelegate.Set(this.ReconnectButton.onClick, this.OnTapReconnect);
		var tapObservable = new Subject<Unit>();
		var trigger = this.Shinoa.gameObject.AddComponent<UIEventTrigger>();
		EventDelegate.Set(trigger.onClick, () => tapObservable.OnNext(Unit.Default));
		// StartWith hides the mark and starts the timer at once. Each tap hides it again and
		// Throttle restarts the 15-second wait, so the mark shows only after 15 seconds with no
		// taps.
		tapObservable.TakeWhile(_ => this != null)
			.StartWith(Unit.Default)
			.Do(_ => {
				if (ZzzMark != null) {
					ZzzMark.gameObject.SetActive(false);
				}
			})
			.Throttle(System.TimeSpan.FromSeconds(15.0f))
			.Subscribe(_ => {
				if (ZzzMark != null) {
					ZzzMark.gameObject.SetActive(true);
				}
			});
		StartCoroutine(ZzzAnimationRoutine());

		yield break;
	}

	public IEnumerator Unload() {
		yield break;
	}

	public IEnumerator Dispose() {
		WebAPIController.forceDisableRetry = false;
		WebAPIController.forceDisableVersionCheck = false;

		yield break;
	}
	
	private void OpenWebview() {
		var root = this.View.GetComponentInParent<UIRoot>();
		// Example: manualHeight 1136, View height 900, local y 20 and a 1280x2272 screen give base
		// 118 and scale 2, so top is 196, bottom is 276 and each side is (1280-1200)/2 = 40.
		var basePaddingHeight = (root.manualHeight - this.View.height) / 2f;
		var scalingFactor = (float)Screen.height / (float)root.manualHeight;
		var paddingTop = (int)((basePaddingHeight - this.View.transform.localPosition.y) * scalingFactor);
		var paddingBottom = (int)((basePaddingHeight + this.View.transform.localPosition.y) * scalingFactor);
		var paddingSide = (int)((Screen.width - this.View.width * scalingFactor) / 2f);

		var webview = this.gameObject.AddMissingComponent<WebViewObject>();
		this.webview = webview;
		this.webview.Init(null);
		SetVisibleWebView(true);
		this.webview.SetMargins(paddingSide, paddingTop, paddingSide, paddingBottom);
	}

	private void OnTapReconnect() {
		// The sound plays even when the tap is ignored. Finally releases the lock only after
		// ReconnectRoutine ends, including its 3-second wait.
		SoundManager.Play(SoundID.SE_0002);
		if (this.lockReconnect) {
			return;
		}
		this.lockReconnect = true;

		this.ReconnectRoutine()
		.ToObservable()
		.Finally(() => {
			this.lockReconnect = false;
		})
		.Subscribe();
	}

	private IEnumerator ReconnectRoutine() {
		this.lockReconnect = true;

		using (CommonUI.ShowLoadingIndicator(false)) {
			this.SetVisibleWebView(false);
			
			var api = new GetGameStatus();
			api.Call();
			while (!api.isDone) {
				yield return null;
			}
			// Any error, missing result or nonzero status reloads the page and shows it again.
			if (api.error == null && api.result != null && api.result.game_status == 0) {
				SceneManager.ChangeScene("TitleScene");
			}
			else {
				this.SetVisibleWebView(true);
			}
		}

		yield return new WaitForSeconds(3.0f);

		yield break;
	}

	private IEnumerator ZzzAnimationRoutine() {
		while (this != null) {
			foreach (var child in ZzzMarkChildren) {
				child.gameObject.SetActive(false);
			}
			// Waits until the mark is shown, then reveals its children one per second before the
			// loop hides them all again.
			while (!this.ZzzMark.gameObject.activeSelf) {
				yield return null;
			}

			foreach (var child in ZzzMarkChildren) {
				child.gameObject.SetActive(true);
				yield return new WaitForSeconds(1f);
			}
		}

		yield break;
	}

	private void SetVisibleWebView(bool b) {
		if (b) {
			// Loading before each show means every failed reconnect displays a newly fetched page.
			webview.LoadURL(GetMaintenanceUrl());
		}
		webview.SetVisibility(b);
	}

	public static string GetMaintenanceUrl() {
		// Random.Range with int arguments excludes its upper bound, so the query value runs from
		// 10000 to 99998 and the URL usually differs between loads.
		return string.Format("{0}/Maintenance/index.html{1}", WebAPIConf.StorageServerPath, "?r=" + Random.Range(10000, 99999));
	}
	
	GameObject IScene.gameObject { get { return this.gameObject; } }
}
