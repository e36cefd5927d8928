/*
 * Keeps one shared UI layer alive across scenes: header, footer, a touch-lock cover, the loading
 * display, dialogs and a tap particle effect. Other code reaches it through static methods that go
 * through the Instance set in Awake. Touch locks and loading displays are counted with token
 * lists: each call returns an IDisposable, and the cover or the loading display hides only when
 * its list empties. ShowLoadingIndicator takes a touch lock as part of its own token, and
 * WaitWithIndicator wraps a task in that indicator. Dialogs and locks add Android back-button
 * entries that go away when they close, and every scene change clears those callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UniLinq;

using UniRx;
using UniRx.Triggers;

using Data;
using Data.Gen;

using WebAPI;
using WebAPI.Gen;

/// <summary>
/// CommonUI
///
/// 共通画面(ヘッダー、フッター)及びそのロジック
/// </summary>
public class CommonUI : MonoBehaviour
{
	// MARK: inspector properties

	/// <summary>共通ヘッダインスタンス</summary>
	public Header Header;
	/// <summary>ロビー等ヘッダインスタンス</summary>
	public HeaderLobby HeaderLobby;
	/// <summary>共通フッタインスタンス</summary>
	public Footer Footer;
	/// <summary>タッチ操作無効化時に表示するウィジット</summary>
	public UIWidget LockCover;
	/// <summary>オーバーレイコントローラインスタンス</summary>
	public OverlayController Overlay;
	/// <summary>PvPフッターのCoverスプライト</summary>
	public UISprite PvpFooterCover = null;
	/// <summary>メッセージダイアログプレハブ</summary>
	public MessageDialog MessageDialogPrefab;
	/// <summary>ロード中表示機構プレハブ</summary>
	public LoadingDisplay LoadingDisplayPrefab;
	/// <summary>黒幕プレハブ</summary>
	public UIWidget BlackCoverPrefab;
	/// <summary>ダイアログの色</summary>
	public Color DialogBackColor;

	/// <summary>
	/// The UICamera.onClick handler set in Awake spawns this under Overlay at each tap position.
	/// </summary>
	public GameObject TapEffectPrefab;

	public static CommonUI Instance { get; private set; }

	public static AndroidBackButtonController BackButton { get; private set; }

	// MARK: private properties

	private List<IDisposable> lockTokens = new List<IDisposable>();
	/// <summary>
	/// Outstanding ShowLoadingIndicator tokens; when the last one is removed, the display is hidden
	/// and its reference is dropped.
	/// </summary>
	private List<IDisposable> loadingTokens = new List<IDisposable>();
	/// <summary>
	/// ShowLoadingIndicator creates this on demand and it is set back to null when the last loading
	/// token goes, so the next call adds a fresh instance under Overlay.
	/// </summary>
	private LoadingDisplay mLoadingDisplay;

	// MARK: instant methods

	/// <summary>
	/// Awake
	///
	/// アプリケーション開始時に呼ばれる
	/// </summary>
	void Awake ()
	{
		// インスタンス記録。
		Instance = this;
        // The static members work only after this Awake has run. Before that, UILock and
        // ShowLoadingIndicator return tokens that lock and show nothing, while OpenDialog and
        // OpenErrorDialog need Instance to be set.
        BackButton = new AndroidBackButtonController(Instance.gameObject);

		Header.gameObject.SetActive(false);
		Footer.gameObject.SetActive(false);
		LockCover.gameObject.SetActive(false);

		// CommonUI自体はシーンが遷移しても破棄されない
		DontDestroyOnLoad(this.gameObject);

		// シーン切り替え通知を受けたらバックボタンのコールバックを破棄
		SceneManager.ChangeSceneEventDispatcher.TakeWhile(_ => this != null).Subscribe(scene => {
            // Runs on each scene change; TakeWhile on this != null ends the subscription at the
            // first event after this object has been destroyed.
            BackButton.ClearCallbacks();
        });

		UICamera.onClick += (target) => {
			// On each click the effect is parented to Overlay and moved to its layer. It is placed
			// at the touch's screen position, at z -0.1, through the camera that took the press,
			// then kept hidden for one frame before being shown.
			var tapEffect = NGUITools.AddChild(Overlay.gameObject, TapEffectPrefab.gameObject);
			NGUITools.SetChildLayer(tapEffect.transform, Overlay.gameObject.layer);
			var touch = UICamera.currentTouch;
			tapEffect.transform.position = touch.pressedCam.ScreenToWorldPoint(new Vector3(touch.pos.x, touch.pos.y, -0.1f));
			tapEffect.gameObject.SetActive(false);
			Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_ => {
				tapEffect.gameObject.SetActive(true);
				var particle = tapEffect.GetComponentInChildren<ParticleSystem>();
				// Destroys the effect on the first frame where the particle system's time has
				// reached its duration.
				Observable.EveryUpdate().SkipWhile(__ => particle.time < particle.duration).Take(1).Subscribe(__ => {
					GameObject.Destroy(tapEffect);
				});
			});
		};
	}

	// MARK: class methods

	/// <summary>
	/// UILock
	///
	/// タッチ操作無効化のトークンを取得する
	/// トークンを破棄すると、再び操作可能になります。
	/// </summary>
	/// <returns>取得したトークン</returns>
	public static IDisposable UILock ()
	{
		// With no Instance the caller still gets a disposable, but nothing is locked.
		IDisposable token = Disposable.Empty;
		if (Instance != null) {
			var lockback = CommonUI.BackButton.AddCallback(null, false);
			token = Disposable.Create(() => {
				if (Instance.lockTokens.Contains(token)) {
					Instance.lockTokens.Remove(token);
				}
				// Each lock's back entry goes with it; the cover hides only when the last
				// outstanding lock is gone.
				lockback.Dispose();
				if (Instance.lockTokens.Count == 0) {
					Instance.LockCover.gameObject.SetActive(false);
				}
			});
			// Locks may overlap: after two calls and one dispose, the cover stays up until the
			// second token is disposed.
			Instance.lockTokens.Add(token);
			Instance.LockCover.gameObject.SetActive(true);
		}
		return token;
	}

	/// <summary>
	/// ShowLoadingIndicator
	///
	/// ロード中の表示を行う
	/// 表示は戻り値を破棄すると終了。
	/// </summary>
	/// <returns>表示用のトークン</returns>
	public static IDisposable ShowLoadingIndicator (bool isLong = false)
	{
		var token = new CompositeDisposable();
		if (Instance != null) {
			if (Instance.mLoadingDisplay == null) {
				Instance.mLoadingDisplay = Instance.Overlay.AddChild(Instance.LoadingDisplayPrefab.gameObject).GetComponent<LoadingDisplay>();
			}
			// For long loads a random tip is shown; Random.Range with int bounds excludes the
			// upper bound, so indices run from 0 to count minus 1.
			if (isLong) {
				var mstTips = MasterData.All<MstTips>();
				var mstTip = mstTips.ElementAt(UnityEngine.Random.Range(0, mstTips.Count()));
				Instance.mLoadingDisplay.SetTips(mstTip);
			}

			token.Add(Disposable.Create(() => {
				if (Instance.loadingTokens.Contains(token)) {
					Instance.loadingTokens.Remove(token);
				}
				if (Instance.loadingTokens.Count == 0) {
					Instance.mLoadingDisplay.gameObject.SetActive(false);
					Instance.mLoadingDisplay = null;
				}
			}));
			// Loading also locks touches; disposing the composite releases both the display entry
			// and the lock.
			token.Add(UILock());
			Instance.loadingTokens.Add(token);
		}
		return token;
	}

	/// <summary>
	/// SetAssetLoaderToLoading
	///
	/// アセットロードのローディング表示処理
	/// </summary>
	/// <param name="loader">Loader.</param>
	public static void SetAssetLoaderToLoading (AssetLoader loader)
	{
		// Has an effect only while a loading display exists, that is, between ShowLoadingIndicator
		// and the disposal of its last token.
		if (Instance != null && Instance.mLoadingDisplay != null) {
			Instance.mLoadingDisplay.SetAssetLoader(loader);
		}
	}

	/// <summary>
	/// OpenDialog
	///
	/// ダイアログを開く
	/// </summary>
	/// <returns>The dialog.</returns>
	public static GameObject OpenDialog (GameObject prefab, Action onClose = null, bool isCover = true)
	{
		var dialog = Instance.Overlay.AddChild(prefab);
		// The cover is added as a sibling under the dialog's parent. When isCover is false it is a
		// nearly transparent black (alpha 0.1) instead of DialogBackColor.
		var cover = NGUITools.AddChild(dialog.transform.parent.gameObject, Instance.BlackCoverPrefab.gameObject).GetComponent<UIWidget>();
		cover.gameObject.SetActive(true);
		cover.color = isCover ? Instance.DialogBackColor : new Color(0, 0, 0, 0.1f);

		var token = Disposable.Empty;
        // The back button plays a sound and deactivates the dialog; the poll below then detects
        // the close, not this callback.
        var backToken = CommonUI.BackButton.AddCallback(() => {
            SoundManager.Play(SoundID.SE_0003);
            dialog.gameObject.SetActive(false);
        });

        // Polls every frame until the dialog is destroyed or inactive. It then removes the back
        // entry, stops polling and calls onClose once.
        token = Observable.EveryUpdate().Where(_ => dialog == null || dialog.gameObject.activeSelf == false).Subscribe(_ => {
            backToken.Dispose();
			token.Dispose();
			if (onClose != null) {
				onClose();
			}
		});

		dialog.transform.localScale = Vector3.zero;
		// EveryUpdate counts frames from 0, so seven frames give scales 0, 1/6, up to 6/6 = 1.
		// Only after this pop-in finishes does a tap on the cover close the dialog.
		Observable.EveryUpdate().Take(7).Subscribe(x => {
			if (dialog != null) {
				dialog.transform.localScale = Vector3.one * x / 6f;
			}
		}, () => {
			if (cover != null) {
				var trigger = cover.gameObject.AddComponent<UIEventTrigger>();
				EventDelegate.Add(trigger.onClick, () => {
					if (dialog != null) {
						dialog.gameObject.SetActive(false);
					}
				});
			}
		});
		return dialog;
	}

	/// <summary>
	/// WaitWithIndicator
	///
	/// ローディング表示を行いながら、コールバックを待つ。
	/// </summary>
	/// <param name="task">待機するコールバック</param>
	/// <param name="callback">終了後のコールバック</param>
	/// <param name="onError">エラー時コールバック(省略した場合、通信エラーダイアログが表示される)</param>
	public static void WaitWithIndicator (IEnumerator task, Action callback, Action<Exception> onError = null)
	{
		CommonUI.WaitWithIndicator(task.ToObservable(), callback, onError);
	}

	/// <summary>
	/// WaitWithIndicator
	///
	/// ローディング表示を行いながら、コールバックを待つ。
	/// </summary>
	/// <param name="task">待機するコールバック</param>
	/// <param name="callback">終了後のコールバック</param>
	/// <param name="onError">エラー時コールバック(省略した場合、通信エラーダイアログが表示される)</param>
	public static void WaitWithIndicator (IObservable<Unit> task, Action callback, Action<Exception> onError = null)
	{
		// A null callback becomes a no-op, and a null onError falls back to
		// SceneManager.ErrorHandler.
		if (callback == null) {
			callback = () => {};
		}
		if (onError == null) {
			onError = SceneManager.ErrorHandler;
		}

		var token = CommonUI.ShowLoadingIndicator();
		// Finally disposes the indicator on completion, error or unsubscription alike; emitted
		// values are ignored.
		task.Finally(() => {
			token.Dispose();
		}).Subscribe(_ => {}, ex => {
            onError(ex);
        }, () => {
            callback();
        });
	}

	public static void OpenErrorDialog(string message, string button, Action onClose)
	{
		// The error dialog has an empty title and one button that calls onClose.
		var dialog = Instance.Overlay.AddChild(Instance.MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
		dialog.SetMessage(string.Empty, message);
		dialog.AddButton(button, onClose, "bule");
	}
}
