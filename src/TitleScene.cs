/*
 * Runs the title screen. Init hides the shared header and footer UI, resets player data, wires the
 * three buttons and starts InitRoutine, whose exceptions go to SceneManager.ErrorHandler.
 * InitRoutine logs in when saved data exists and can wipe it on error 90201. With no data it shows
 * the caution and terms dialogs and runs GameStartRoutine directly; otherwise it fetches which
 * title characters to show, waits for the intro animation, then reveals the buttons and plays
 * voices. GameStartRoutine, reached from the start button or the new-player path, resumes pending
 * purchases, checks tutorial and suspended-battle state, loads data, and changes scene. Every
 * dialog wait polls a local flag, set by the dialog's close callback, once per frame.
 */
using System.Collections;
using UnityEngine;
using UniRx;
using WebAPI;
using WebAPI.Gen;
using static WebAPI.Gen.BuyChargesStone;

public class TitleScene : MonoBehaviour, IScene {
	public Animator TitleAnimator;

	/// <summary>
	/// The five character objects are switched on or off by InitRoutine from the server keys "1" to
	/// "5", in this declaration order.
	/// </summary>
	public GameObject Yuichiro;
	public GameObject Shinoa;
	public GameObject Kimizuki;
	public GameObject Yoichi;
	public GameObject Mitsuba;
	
	/// <summary>
	/// The three buttons start hidden in Init and are shown only once the title animation has
	/// finished in InitRoutine.
	/// </summary>
	public UIButton GameStart;
	public UIButton CacheClear;
	public UIButton DataTransfer;
	public UIWidget BlackCover;
	public UILabel PlayerID;
	public UILabel GameVersion;
	
	public MessageDialog MessageDialogPrefab;
	
	/// <summary>
	/// Init ends on its first step, while InitRoutine keeps running as a separate UniRx
	/// subscription. Any exception thrown inside it is routed to SceneManager.ErrorHandler.
	/// </summary>
	public IEnumerator Init() {
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
		CommonUI.Instance.PvpFooterCover.gameObject.SetActive(false);
		SoundManager.Play(SoundID.BGM_0001, false);
		AssetProfile.ClearCRCTable();
		PlayerData.Reset();
		
		GameStart.gameObject.SetActive(false);
		CacheClear.gameObject.SetActive(false);
		DataTransfer.gameObject.SetActive(false);
		// Listeners are attached while the buttons are still inactive, so no tap can reach them
		// before InitRoutine reveals the buttons.
		EventDelegate.Add(GameStart.onClick, OnTapGameStart);
		EventDelegate.Add(CacheClear.onClick, OnTapCacheClear);
		EventDelegate.Add (DataTransfer.onClick, OnTapDataTransfer);
		
		PlayerID.gameObject.SetActive(false);
		GameVersion.gameObject.SetActive(false);
		// For an AppInfo version of 1.2.0 the label reads "Ver.1.2.0".
		GameVersion.text = string.Format("Ver.{0}", AppInfo.info.version);
		
		// Preloads the same five voice IDs that InitRoutine plays at its end. The preload is
		// started but not awaited.
		SoundManager.Preload(SystemVoiceID.v_001_002_001, SystemVoiceID.v_005_002_001, SystemVoiceID.v_003_002_001, SystemVoiceID.v_004_002_001, SystemVoiceID.v_006_002_001).StartAsCoroutine();

		InitRoutine().ToObservable().Subscribe(_ => {}, ex => SceneManager.ErrorHandler(ex));
		
		yield break;
	}
	
	public IEnumerator Unload() {
		yield break;
	}
	
	public IEnumerator Dispose() {
		// Only Header and Footer are switched back on here. HeaderLobby and PvpFooterCover, which
		// Init also hid, are left as they are.
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.Footer.gameObject.SetActive(true);
		yield break;
	}

	/// <summary>
	/// This explicit interface member exposes the MonoBehaviour's own gameObject through IScene.
	/// </summary>
	GameObject IScene.gameObject { get { return base.gameObject; } }
	
	
	private IEnumerator InitRoutine() {
		bool showYuichiro = true;
		bool showShinoa = true;
		bool showKimizuki = true;
		bool showYoichi = true;
		bool showMitsuba = true;
		
		// With saved data, login runs first. Only a WebAPIException with error code 90201 is
		// handled here; any other exception is rethrown and ends the routine.
		if (PlayerDataManager.DataExists ()) {
			LazyTask<Unit> login = PlayerDataManager.Login ().ToLazyTask ();
			yield return login.Start ();
			if (login.Exception != null) {
				if (login.Exception is WebAPI.WebAPIException && ((WebAPI.WebAPIException)login.Exception).ErrorCode == 90201) {
					bool closed = false;
					bool canceled = false;
					// The loop below waits for the dialog's close callback, and canceled records
					// whether the cancel button was used.
					MessageDialog dialog = CommonUI.OpenDialog (MessageDialogPrefab.gameObject, () => closed = true).GetComponent<MessageDialog> ();
					dialog.ModalCover.gameObject.SetActive (true);
					dialog.SetMessage (string.Empty, "この端末で継続してプレイはできません。\n新規データを作成してプレイしてください。");
					dialog.AddButton ("キャンセル", () => canceled = true, "red");
					dialog.AddButton ("新規データ作成", dialog.Close, "bule");
					while (!closed) {
						yield return null;
					}
					if (canceled) {
                        // Reloading TitleScene runs Init again with the saved data untouched.
                        SceneManager.ChangeScene("TitleScene");
						yield break;
					} else {
						// After ClearData, the DataExists check below decides whether the
						// new-player branch runs.
						PlayerDataManager.ClearData ();
					}
				} else {
					throw login.Exception;
				}
			}
		}
		
		//データ作成
		if (!PlayerDataManager.DataExists ()) {
			// From here the routine ends inside this block, either by continuing into
			// GameStartRoutine or by throwing, so the title buttons are never shown on this path.
			PlayerID.text = string.Empty;

			yield return StartCoroutine(OpenCautionDialog());

			// 利用規約
			bool agreement = false;
			// The terms dialog reopens after each reading of the terms. The loop ends only when
			// the agree button sets agreement.
			while (!agreement) {
				bool closed = false;
				bool showTerm = false;
				MessageDialog dialog = CommonUI.OpenDialog (MessageDialogPrefab.gameObject, () => closed = true).GetComponent<MessageDialog> ();
				dialog.ModalCover.gameObject.SetActive (true);
				dialog.SetMessage ("利用規約", "本サービスは、利用規約に同意して\n利用を開始してください。\nまた、未成年の方は、親権者の同意が必要です。\n※ないようがわからないかたは\nおうちのひとにがめんをみせてください。");
				dialog.AddButton ("規約を読む", () => showTerm = true, "green");
				dialog.AddButton ("同意する", () => agreement = true, "bule");
				// A no-op back-button callback is held while the dialog is open, and the using
				// block disposes it afterwards.
				using (CommonUI.BackButton.AddCallback(() => {}, false)) {
					while (!closed) {
						yield return null;
					}
				}
				if (showTerm) {
					// The path is appended as is, so a StorageServerPath ending in a slash would
					// give a double slash.
					string url = WebAPIConf.StorageServerPath;
					url += "/Help/rules/android/agreement_android/index.html";
					closed = false;
					// The wait ends when the page is closed, or when it could not be opened.
					WebViewScene.Open (url, onClose: () => closed = true, onError: () => closed = true);
					while (!closed) {
						yield return null;
					}
				}
			}
			
			// New players go straight into the game-start flow, and its exception is rethrown into
			// this routine's error handler.
			LazyTask<Unit> startRoutine = GameStartRoutine ().ToObservable ().ToLazyTask ();
			yield return startRoutine.Start ();
			if (startRoutine.Exception != null) {
				throw startRoutine.Exception;
			}
			yield break;
		}
		
		NotificationManager.SetLastLoginTag(WebAPI.Time.Now);
		
		// Only existing players reach this point, after a successful login.
		PlayerID.text = string.Format ("プレイヤーID：{0}", PlayerData.PlayerId);
		{
			var api = new GetTitleCharacter ();
			api.checkCrossDateLine = false;
			api.Call ();
			while (!api.isDone) {
				yield return null;
			}
			if (api.error != null) {
				throw api.error;
			} else {
				
				// A character is shown only when its key exists and its value is exactly 1. For
				// example, {"1":1,"2":0} shows the first object and hides the other four.
				showYuichiro = api.result.view_characters.ContainsKey("1") && api.result.view_characters["1"] == 1;
				
				showShinoa = api.result.view_characters.ContainsKey("2") && api.result.view_characters["2"] == 1;
				
				showKimizuki = api.result.view_characters.ContainsKey("3") && api.result.view_characters["3"] == 1;
				
				showYoichi = api.result.view_characters.ContainsKey("4") && api.result.view_characters["4"] == 1;
				
				showMitsuba = api.result.view_characters.ContainsKey("5") && api.result.view_characters["5"] == 1;

				Yuichiro.SetActive(showYuichiro);
				Shinoa.SetActive(showShinoa);
				Kimizuki.SetActive(showKimizuki);
				Yoichi.SetActive(showYoichi);
				Mitsuba.SetActive(showMitsuba);
			}
		}
		
	
		// Waits until layer 0's current state reaches normalizedTime 1, the end of its first pass,
		// before firing FadeIn.
		AnimatorStateInfo state = TitleAnimator.GetCurrentAnimatorStateInfo (0);
		while (state.normalizedTime < 1f) {
			yield return null;
			state = TitleAnimator.GetCurrentAnimatorStateInfo (0);
		}
		TitleAnimator.SetTrigger ("FadeIn");
		
		// The single-frame yield lets the FadeIn trigger take effect before the state is read. The
		// loop then waits while the animator stays in TitleOverlayClear.
		yield return null;
		state = TitleAnimator.GetCurrentAnimatorStateInfo (0);
		while (state.IsName ("TitleOverlayClear")) {
			yield return null;
			state = TitleAnimator.GetCurrentAnimatorStateInfo (0);
		}
		
		GameStart.gameObject.SetActive (true);
		CacheClear.gameObject.SetActive (true);
		DataTransfer.gameObject.SetActive (true);
		PlayerID.gameObject.SetActive (true);
		GameVersion.gameObject.SetActive (true);
		
		if(showYuichiro){
			SoundManager.Play(SystemVoiceID.v_001_002_001, false);
		}

		if(showShinoa){
			SoundManager.Play(SystemVoiceID.v_005_002_001, false);
		}

		if(showKimizuki){
			SoundManager.Play(SystemVoiceID.v_003_002_001, false);
		}

		if(showYoichi){
			SoundManager.Play(SystemVoiceID.v_004_002_001, false);
		}
		
		if(showMitsuba){
			SoundManager.Play(SystemVoiceID.v_006_002_001, false);
		}
		
		// This back-button callback has no using block, so it stays registered after the routine
		// ends.
		CommonUI.BackButton.AddCallback(OnTapExit, false);
		
	}
	
	/// <summary>
	/// Shows a caution dialog with a single OK button and blocks the back key until the dialog
	/// closes.
	/// </summary>
	private IEnumerator OpenCautionDialog() {
		bool closed = false;
		MessageDialog dialog = CommonUI.OpenDialog (MessageDialogPrefab.gameObject, () => closed = true).GetComponent<MessageDialog> ();
		dialog.ModalCover.gameObject.SetActive (true);
		dialog.SetMessage (string.Empty, "一部端末では、端末スペックの問題により、" +
				"快適なプレイをお楽しみ頂けない場合がございます。" +
				"詳しくはストア、公式サイトにて推奨環境をご確認ください。");
		dialog.AddButton ("OK", dialog.Close, "bule");
		
		using (CommonUI.BackButton.AddCallback(() => {}, false)) {
			while (!closed) {
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// TapSkip is only triggered while the overlay state is playing. Taps at other times do
	/// nothing.
	/// </summary>
	public void OnTapBackground() {
		if (TitleAnimator.GetCurrentAnimatorStateInfo (0).IsName ("TitleOverlayClear")) {
			TitleAnimator.SetTrigger ("TapSkip");
		}
	}

	public void OnTapGameStart() {
		SoundManager.Play(SoundID.SE_0002, false);

		GameStartRoutine().ToObservable().Subscribe(_ => {}, ex => SceneManager.ErrorHandler(ex));
	}

	private IEnumerator GameStartRoutine() {
		// Fades the button target from alpha 1 to 0 over 0.5 seconds. StartWith(0) makes the first
		// value 1; after 0.25 s the accumulated time gives 1 - 0.25/0.5 = 0.5. Once the value goes
		// negative the stream completes and alpha is set to 0. TakeWhile(this != null) stops it if
		// the scene object is destroyed.
		GameStart.GetComponent<TweenAlpha> ().enabled = false;
		var gameStartTarget = GameStart.tweenTarget.GetComponent<UIWidget> ();
		Observable.EveryUpdate ()
			.TakeWhile (_ => this != null)
			.Select (_ => UnityEngine.Time.deltaTime)
			.StartWith (0f)
			.Scan ((x, y) => x + y)
			.Select (x => 1f - (x / 0.5f))
			.TakeWhile (x => x >= 0f)
			.Subscribe (x => gameStartTarget.alpha = x, () => gameStartTarget.alpha = 0f);
		// The UIButton component stays disabled for the rest of this routine, and nothing here
		// re-enables it.
		GameStart.enabled = false;

		using (CommonUI.ShowLoadingIndicator(false)) {
			LazyTask<IAPTransaction> IAPInit = IAPManager.InitAndResumeTransaction().ToLazyTask();
			yield return IAPInit.Start();
			Debug.Log("IAPManager Init Completed");
			// A failed IAP initialisation is only logged and the start continues. A non-null
			// Result is a pending transaction that is then fixed.
			if (IAPInit.Exception != null) {
				Debug.LogError(IAPInit.Exception);
			} else if (IAPInit.Result != null) {
				LazyTask<BuyChargesStoneResponse> transaction = IAPManager.FixTransaction(IAPInit.Result).ToLazyTask();
				yield return transaction.Start();
				if (transaction.Exception != null) {
					// IAPException from FixTransaction is ignored. Any other exception aborts the
					// start.
					if (!(transaction.Exception is IAPException)) {
						throw transaction.Exception;
					}
				} else if (transaction.Result != null) {
					PlayerData.Status.Stones = transaction.Result.stones;
					bool closed = false;
					MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, () => closed = true).GetComponent<MessageDialog>();
					dialog.SetMessage(string.Empty, "未反映分の鬼呪石を反映しました。");
					dialog.AddButton("OK", dialog.Close, "bule");
					while (!closed) {
						yield return null;
					}
				}
			}
				
			// ゲーム開始
			if (!PlayerDataManager.DataExists ()) {
				SceneManager.ChangeScene("NewGameScene");
				yield break;
			}
			
			{
				// The result's exist and type fields drive both the tutorial reset and the resume
				// dialog further down.
				var api = new CheckTmpBattle ();
				api.checkCrossDateLine = false;
				api.Call ();
				while (!api.isDone) {
					yield return null;
				}
				if (api.error != null) {
					throw api.error;
				}

				// チュートリアル
				LazyTask<WebAPI.Gen.GetMypageInfo.GetMypageInfoResponse> getPlayerData = PlayerDataManager.GetInfo(new PlayerDataManager.InfoKey[1]).ToLazyTask();
				yield return getPlayerData.Start();
				if (getPlayerData.Exception != null) {
					throw getPlayerData.Exception;
				}
				
				// The tutorial is unfinished, there is no suspended battle, and the player left
				// during one of the six quest steps, so the account is recreated and player info
				// fetched again.
				if (!TutorialController.IsFinished(TutorialFlag.EndComment) && !api.result.exist) {
					TutorialFlag flag = TutorialController.GetInProgressFlag();
					Debug.Log("### " + flag);
					if (flag == TutorialFlag.PrologueQuest1 || flag == TutorialFlag.BattleQuest1 || flag == TutorialFlag.EpilogueQuest1 || flag == TutorialFlag.PrologueQuest2 || flag == TutorialFlag.BattleQuest2 || flag == TutorialFlag.EpilogueQuest2) {
						// チュートリアルの途中離脱は、ユーザーデータを再度作成して記録を消す。
						PlayerDataManager.ClearData();
						LazyTask<Unit> createUser = PlayerDataManager.CreateUser().ToLazyTask();
						yield return createUser.Start();
						if (createUser.Exception != null) {
							throw createUser.Exception;
						}
						getPlayerData = PlayerDataManager.GetInfo(new PlayerDataManager.InfoKey[1]).ToLazyTask();
						yield return getPlayerData.Start();
						if (getPlayerData.Exception != null) {
							throw getPlayerData.Exception;
						}
					} 
				}
				
				// MasterData-API
				LazyTask<Unit> masterDataInitTask = MasterDataManager.Init().ToLazyTask();
				yield return masterDataInitTask.Start();
				if (masterDataInitTask.Exception != null) {
					throw masterDataInitTask.Exception;
				}

				// MyPage-API
				LazyTask<Unit> getInfoTask = PlayerDataManager.GetInfo(new []{
						PlayerDataManager.InfoKey.Card,
						PlayerDataManager.InfoKey.Party,
						PlayerDataManager.InfoKey.Item
					}).Select(_ => Unit.Default).Concat(new [] {
						PlayerDataManager.GetDefenseSchedule(),
						PlayerDataManager.GetPvpParty(),
						CardSpecialForce.Init()
					}).ToLazyTask();
				yield return getInfoTask.Start();
				if (getInfoTask.Exception != null) {
					throw getInfoTask.Exception;
				}

				// チュートリアル
				if (!TutorialController.IsFinished(TutorialFlag.EndComment)) {
					// チュートリアルの途中ならServerとの同期終了後に、Atlas読み込みしてチュートリアルへ遷移する。
					LazyTask<Unit> atlasInit = AtlasInfo.InitAtlases().ToLazyTask();

					yield return atlasInit.Start();
					if (atlasInit.Exception != null) {
						throw atlasInit.Exception;
					}
					TutorialController.SendToInProgressScene();
					yield break;

				}

				// A type other than 1 or 2 still opens the dialog with an empty message, then
				// matches neither branch and continues to MypageScene.
				if(api.result.exist){
				
					string message = string.Empty;
					if(api.result.type == 1) {
						message = "前回プレイしていたバトルの中断データが存在します。\n再開しますか？\n\nキャンセルすると中断データは削除され、バトルは敗北になります。";
					}else if(api.result.type == 2) {
						message = "前回プレイしていた「日本帝鬼軍・特務演習」の中断データが存在します。\n中断状態から再開しますか？\nキャンセルすると、この中断データは削除され、敗戦処理が行われます。";
					}
				
					bool closed = false;
					bool cancel = false;
					MessageDialog dialog = CommonUI.OpenDialog (MessageDialogPrefab.gameObject, () => closed = true).GetComponent<MessageDialog> ();
					dialog.ModalCover.gameObject.SetActive (true);
					dialog.SetMessage ("バトルを再開しますか？", message);
					// Cancel sets cancel, and only OK calls dialog.Close directly. The loop waits
					// for the close callback either way.
					dialog.AddButton ("キャンセル", ()=>cancel = true, "red");
					dialog.AddButton ("OK", dialog.Close, "bule");
					while (!closed) {
						yield return null;
					}
					
					if(api.result.type == 1) {
						if(!cancel){
							// MainQuestのバトルに入る。
					
							// Atlas-API
							// Atlasのデータを検証して、古ければ取得しなおしてからバトルに遷移する
							LazyTask<Unit> atlasInit = AtlasInfo.InitAtlases().ToLazyTask();
							
							yield return atlasInit.Start();
							if (atlasInit.Exception != null) {
								throw atlasInit.Exception;
							}
							
							BattleMainSceneContext battleContext = new BattleMainSceneContext();
				            SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", battleContext, true);
							yield break;
						} else {
							// キャンセル→再開しないのでバトルの中断データを消す
							RetireBattle retire = new RetireBattle();
							retire.Call();
							while(!retire.isDone) {
								yield return null;
							}
							if (retire.error != null) {
								throw retire.error;
							}
						}
					} else if(api.result.type == 2) {
						if(!cancel){
							// PvPのバトルに入る。

							// Atlas-API
							// Atlasのデータを検証して、古ければ取得しなおしてからバトルに遷移する
							LazyTask<Unit> atlasInit = AtlasInfo.InitAtlases().ToLazyTask();
						
							yield return atlasInit.Start();
							if (atlasInit.Exception != null) {
								throw atlasInit.Exception;
							}
						
							BattlePvpSceneContext battleContext = new BattlePvpSceneContext();
                            SceneManager.ChangeScene<BattlePvpSceneContext>("BattlePvpScene", battleContext, true);
							yield break;
						
						} else {
							// キャンセル→再開しないのでバトルの中断データを消す
							RetirePvpBattle retire = new RetirePvpBattle();
							retire.Call();
							while(!retire.isDone) {
								yield return null;
							}
							if (retire.error != null) {
								throw retire.error;
							}
						}	
					}
				}
				
				// Atlas-API
				// MypageSceneへ直接遷移するため、Atlas情報も事前に読み込む
				LazyTask<Unit> atlasInit2 = AtlasInfo.InitAtlases().ToLazyTask();
				yield return atlasInit2.Start();
				if (atlasInit2.Exception != null) {
					throw atlasInit2.Exception;
				}
			}
		}
		
		MypageSceneContext context = new MypageSceneContext();
		// callLoginBonus is set only on this start path into MypageScene.
		context.callLoginBonus = true;
		SceneManager.ChangeScene<MypageSceneContext>("MypageScene", context, true);
		yield break;
	}
	
	private void OnTapExit() {
		// No close callback is passed, so nothing waits on this dialog. The buttons either close
		// it or quit the application.
		MessageDialog dialog = CommonUI.OpenDialog (MessageDialogPrefab.gameObject, null, true).GetComponent<MessageDialog>();
		dialog.SetMessage (string.Empty, "終了しますか？");
		dialog.AddButton ("いいえ", dialog.Close, "red");
		dialog.AddButton ("はい", ExitGame, "bule");
	}

	private void ExitGame() {
		Application.Quit();
	}


	public void OnTapCacheClear() {
		SoundManager.Play(SoundID.SE_0002, false);

		CacheClearRoutine().ToObservable().Subscribe(_ => {}, ex => SceneManager.ErrorHandler(ex));
	}

	/// <summary>
	/// The cancel button has a null callback, so selectClear stays false and the routine ends
	/// without clearing anything.
	/// </summary>
	private IEnumerator CacheClearRoutine() {
		bool closed = false;
		MessageDialog dialog = CommonUI.OpenDialog (MessageDialogPrefab.gameObject, () => closed = true).GetComponent<MessageDialog>();
		dialog.SetMessage("キャッシュクリア", "追加ダウンロードデータのキャッシュをクリアします。\n" + 
												"※ユーザーデータ、所持キャラクター、鬼呪石、購入情報などはクリアされません。\n\n" + 
												"キャッシュクリア後は再度最新データを一括ダウンロードします。\nご利用の通信環境により、ダウンロードに時間がかかる場合がございます。");
		bool selectClear = false;
		dialog.AddButton ("キャンセル", null, "red");
		dialog.AddButton ("OK", () => selectClear = true, "bule");
		while (!closed) {
			yield return null;
		}
		if (!selectClear) {
			yield break;
		}
	
		using (CommonUI.ShowLoadingIndicator(false)) {
			bool cacheClearComplete = false;
			System.Exception error = null;
			// DataStorage.Temp.Clear runs on a worker thread through Observable.Start.
			// ObserveOnMainThread then brings Caching.CleanCache back to Unity's main thread. Both
			// the error and completion handlers set cacheClearComplete, so the wait loop always
			// ends.
			Observable.Start(() => DataStorage.Temp.Clear())
				.ObserveOnMainThread()
				.Do(_ => Caching.CleanCache())
				.Subscribe(_ => {}, ex => { error = ex; cacheClearComplete = true; }, () => cacheClearComplete = true);
			while (!cacheClearComplete) {
				yield return null;
			}
			if (error != null) {
				throw error;
			}
		}
	}



	/// <summary>
	/// The scene changes right after the sound plays, with no confirmation dialog.
	/// </summary>
	public void OnTapDataTransfer() {
		SoundManager.Play(SoundID.SE_0002, false);
		SceneManager.ChangeScene ("DataTransferCodeInputScene");
	}
}
