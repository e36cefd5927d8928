/*
 * Runs a scripted conversation built from scenario nodes. Init handles each header node in order,
 * then chains the body nodes with Concat so that each node's coroutine finishes before the next
 * one starts. ProcessNode sends each node to a handler by its tag name. These handlers share the
 * left and right character slots, the newest message window, the tap subject fed by
 * OnTapMessageArea, and the skipToInputName flag. While that flag is set, animations run without
 * yielding and messages are cut short. SetContext must be called before Init. Completion runs
 * once, whether it comes from the end of the script or from skipping: it sends any in-progress
 * talk tutorial flag and then changes scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using System.Text.RegularExpressions;
using UnityEngine;
using UniRx;
using WebAPI;
using WebAPI.Gen;

using UnityObject = UnityEngine.Object;

/// <summary>
/// トーク画面（会話画面）
/// </summary>
public class TalkScene : MonoBehaviour, IScene, IScene<TalkSceneContext>
{
	#region SerializeField
	/// <summary>
	/// Its texture is replaced by background nodes, and it is shaken together with TalkStage by the
	/// shake effect.
	/// </summary>
	public UITexture BackgroundTexture;
	/// <summary>
	/// Parent for the character objects and the black fade cover.
	/// </summary>
	public GameObject TalkStage;
	/// <summary>
	/// Parent of the stacked message windows. It carries the UIScrollView, and its y position
	/// decides whether a tap advances the script.
	/// </summary>
	public GameObject MessageArea;
	public TalkSceneCharacter CharacterPrefab;
	public UIWidget BlackCoverPrefab;
	/// <summary>
	/// Tint for the character who is not speaking; that character is also moved to depth 0, behind
	/// the speaker at depth 1.
	/// </summary>
	public Color BackCharacterColor;
	public TalkSceneMessageWindow NamedWindowPrefab;
	public TalkSceneMessageWindow NarrationWindowPrefab;
	public TalkSceneInputNameDialog InputNameDialogPrefab;

	#endregion

	#region GameResource

	GameObject IScene.gameObject {
		get { return base.gameObject; }
	}

	#endregion

	/// <summary>
	/// トーク完了フラグ.
	/// </summary>
	bool completed;

	/// <summary>
	/// 名前未入力のため入力画面へ飛ばす
	/// </summary>
	bool skipToInputName;

	/// <summary>
	/// スクリプトの購読
	/// </summary>
	IDisposable subscription;

	/// <summary>
	/// 会話画面のコンテキストを取得する
	/// </summary>
	TalkSceneContext mContext;

	/// <summary>
	/// メッセージスクロール
	/// </summary>
	private UIScrollView mMessageScrollView;

	/// <summary>
	/// 次メッセージへ進行させるアクション.
	/// </summary>
	Subject<Unit> TapMessageSubject;

	/// <summary>
	/// 左にいるキャラクター
	/// </summary>
	TalkSceneCharacter LeftCharacter;

	/// <summary>
	/// 右にいるキャラクター
	/// </summary>
	TalkSceneCharacter RightCharacter;

	/// <summary>
	/// 現在のウィンドウ
	/// </summary>
	TalkSceneMessageWindow CurrentWindow;

	/// <summary>
	/// ボイス再生していたハンドル.
	/// </summary>
	SoundManager.SoundHandle voiceHandle;

	#region IScene
	/// <summary>
	/// Must run before Init, because it creates the tap subject that ProcessParagraph and
	/// OnTapMessageArea use.
	/// </summary>
	public void SetContext(TalkSceneContext context)
	{
		mContext = context;
		TapMessageSubject = new Subject<Unit>();
	}

	public IEnumerator Init()
	{
		// スクロールビューのポジションをリセットしておく
		this.mMessageScrollView = this.MessageArea.GetComponent<UIScrollView>();
		this.mMessageScrollView.ResetPosition();

		// 共通UI無効化
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);

		// ヘッダー処理
		foreach (var node in this.mContext.ScenarioScript.Head) {
			// Header nodes run with isHead true, so a background node here swaps the image without
			// a fade. All of them finish before the body subscription is made.
			yield return StartCoroutine(this.ProcessNode(node, true));
		}

		// チュートリアルスクリプトで名前いれまでやったならスキップしておく
		if (mContext.TutorialScript && TutorialController.IsFinished(TutorialFlag.RegisterName)) {
			// The flag stays set until an inputname node clears it. Until then animations and text
			// typing are rushed through.
			SkipToInputName();
		}

		// 中身処理
		subscription = this.mContext.ScenarioScript.Body
			.Select(x => Observable.ToObservable(this.ProcessNode(x)))
			.Concat()
			.Subscribe(_ => { },
				ex => {
					// An exception from any body node, including rethrown name-registration
					// errors, ends the chain here. Normal completion calls
					// OnScriptProcessComplete.
					SceneManager.ErrorHandler(ex);
				}, OnScriptProcessComplete);
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		// 共通UI有効化
		CommonUI.Instance.Header.gameObject.SetActive(true);
		// Restores the header and footer that Init hid.
		CommonUI.Instance.Footer.gameObject.SetActive(true);
		yield break;
	}
	#endregion

	/// <summary>
	/// スキップボタン押下時
	/// </summary>
	public void OnTapSkip()
	{
		// チュートリアルスクリプトで途中の場合は名前入力へ飛ばす
		if (mContext.TutorialScript && !TutorialController.IsFinished(TutorialFlag.RegisterName)) {
			// During an unfinished name tutorial, skipping does not end the talk. The script
			// fast-forwards to the name input instead.
			SkipToInputName();
			return;
		}

		// The body subscription may complete later as well; the completed guard ignores that
		// second call.
		OnScriptProcessComplete();
	}

	void SkipToInputName()
	{
		this.skipToInputName = true;
	}

	/// <summary>
	/// メッセージエリアタップ時
	/// </summary>
	public void OnTapMessageArea()
	{
		// The tap only advances when the scroll content's y is below 10. At 10 or more, the tap
		// just snaps the view back to its reset position.
		var bounce = this.MessageArea.transform.localPosition.y < 10f;
		this.mMessageScrollView.ResetPosition();

		if (bounce) {
			// Delivered to whichever ProcessParagraph subscription is active, either to skip
			// typing or to move on to the next node.
			this.TapMessageSubject.OnNext(Unit.Default);
		}
	}

	/// <summary>
	/// スクリプトの実行が終わった
	/// </summary>
	void OnScriptProcessComplete()
	{
		// Both skip and script completion reach this method. Without the guard, the flag would be
		// sent twice and the scene changed twice.
		if (completed) {
			return;
		}

		completed = true;
		// When called from skip, this stops the running body chain.
		subscription.Dispose();

		// チュートリアル用トークは各起点がそれぞれ
		var sendTutorialFlag = TutorialFlag.None;
		var inProgressTutorialFlag = TutorialController.GetInProgressFlag();
		// Only the five talk flags listed are sent. BattleQuest2, like any other flag, leaves
		// sendTutorialFlag at None.
		switch (inProgressTutorialFlag) {
			case TutorialFlag.Prologue:
			case TutorialFlag.PrologueQuest1:
			case TutorialFlag.EpilogueQuest1:
			case TutorialFlag.PrologueQuest2:
			case TutorialFlag.EpilogueQuest2:
				// トーク用のフラグは完了を送信する
				sendTutorialFlag = inProgressTutorialFlag;
				break;
			case TutorialFlag.BattleQuest2:
				// ここからはチュートリアル用のトークを進行しない
				break;
		}
		if (sendTutorialFlag != TutorialFlag.None) {
			// Finally hides the indicator on success and on error alike, but the scene changes
			// only on success.
			IDisposable loadingIndicator = CommonUI.ShowLoadingIndicator();
			TutorialController.SendFinishFlag(sendTutorialFlag)
				.Finally(loadingIndicator.Dispose)
				.Subscribe(_ => {
					// 正常処理
					mContext.CallChangeScene();
				}, ex => {
					SceneManager.ErrorHandler(ex);
				});
		}
		else {
			// 送信するフラグがなければそのまま遷移
			mContext.CallChangeScene();
		}
	}

	/// <summary>
	/// There is no yield here, so the logging runs when this is called. The chosen handler's
	/// enumerator is returned for the caller to iterate, and tags that are not listed go to
	/// ProcessOther.
	/// </summary>
	IEnumerator ProcessNode(TalkScenario.TalkScenarioScriptNode node, bool isHead = false)
	{
		Debug.Log($"ProcessNode({node.TagName})\n{node.Text}");
		Debug.Log(string.Join("\n", node.Attribute.Select(x => $"{x.Key} = {x.Value}").ToArray()));

		switch (node.TagName) {
			case "inputname": return this.ProcessInputName(node);
			case "chara": return this.ProcessCharacter(node);
			case "p": return this.ProcessParagraph(node);
			case "effect": return ProcessEffect(node);
		}
		return this.ProcessOther(node, isHead);
	}

	IEnumerator ProcessInputName(TalkScenario.TalkScenarioScriptNode node)
	{
		int nameLengthLimit = 8;

		// 名前入力に到達したのでスキップ状態を解除
		skipToInputName = false;

		// 既に登録していたらスキップする
		if (TutorialController.IsFinished(TutorialFlag.RegisterName)) {
			yield break;
		}

		bool inputComplete = false;
		// Reopens the input dialog after each server-rejected name, until registration and the
		// flag send both succeed.
		while (!inputComplete) {
			var closed = false;
			var inputName = string.Empty;
			var dialog = CommonUI.OpenDialog(InputNameDialogPrefab.gameObject, () => {
					closed = true;
				}, true).GetComponent<TalkSceneInputNameDialog>();

			EventDelegate.Set(dialog.OKButton.onClick, () => {
				// The cleaned name is written back into the field so the player sees what will be
				// sent. For example, "  太郎  " becomes "太郎" (length 2) and is accepted, while "a"
				// shows the red message and keeps the dialog open.
				dialog.InputNameField.value = ApplyNameRule(dialog.InputNameField.value, nameLengthLimit);
				inputName = dialog.InputNameField.value;
				if (inputName.Length < 2 || string.IsNullOrEmpty(inputName.Trim())) {
					dialog.MessageLabel.text = "[ff0000]2文字以上で入力してください。[-]";
				} else {
					dialog.gameObject.SetActive(false);
				}
			});

			// The back-button registration is held only while the dialog stays open, and the using
			// disposes it once closed is set.
			using (CommonUI.BackButton.AddCallback(null, false)) {
				while (!closed) {
					yield return null;
				}
			}

			// The indicator covers the API call, any error dialog and the flag send.
			using (CommonUI.ShowLoadingIndicator()) {
				var api = new RegistUserName(inputName);
				api.Call();
				while (!api.isDone) {
					yield return null;
				}
				if (api.error != null) {
					var codeError = api.error as WebAPIException;
					if (codeError == null) {
						// Non-API exceptions propagate out of this coroutine and end up in the
						// body chain's error handler.
						throw api.error;
					}
					switch (codeError.ErrorCode) {
						case 90101: {
								// NG文字含む
								var errorDialog = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
								errorDialog.SetMessage("", "不正な文字が含まれています。");
								errorDialog.AddButton("OK", errorDialog.Close, "bule");
								// A destroyed dialog compares equal to null under Unity's object
								// comparison, so this waits until the player closes it.
								while (errorDialog != null) {
									yield return null;
								}
								// 再入力へ
								break;
							}
						case 90102:
						case 90103: {
								// 文字数制限オーバー
								var errorDialog = CommonUI.OpenDialog(CommonUI.Instance.MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
								errorDialog.SetMessage("", "名前が正しく入力されていません。\n[ff0000]※2文字以上8文字以内で入力[-]");
								errorDialog.AddButton("OK", errorDialog.Close, "bule");
								while (errorDialog != null) {
									yield return null;
								}
								// 再入力へ
								break;
							}
						// Error codes not listed abort the talk through the error handler.
						default: throw api.error;
					}
				}
				else {
					// フラグを更新
					var sendFlag = TutorialController.SendFinishFlag(TutorialFlag.RegisterName).ToLazyTask();
					yield return sendFlag.Start();
					// If the flag send fails, the exception is thrown before the name is stored
					// locally.
					if (sendFlag.Exception != null) {
						throw sendFlag.Exception;
					}
					
					PlayerData.Status.Name = inputName;
					inputComplete = true;
				}
			}
		}
	}

	/// <summary>
	/// The order matters because trimming happens after the cut. With limit 8, "   abcdefgh" is cut
	/// to "   abcde" and then trimmed to "abcde".
	/// </summary>
	string ApplyNameRule(string name, int limitLength)
	{
		// ノイズ除去
		name = NGUIText.StripSymbols(name);

		// 改行文字を取り除く
		name = Regex.Replace(name, @"[\r\n]", string.Empty);

		// 指定の最大文字数分取る
		name = name.Substring(0, Mathf.Min(name.Length, limitLength));

		// 前後の空白を削除
		name = name.Trim();
		return name;
	}

	IEnumerator ProcessCharacter(TalkScenario.TalkScenarioScriptNode node)
	{
		var side = node.Attribute["side"];
		// The side "both" sets both flags. For type "show" it still fills only the left slot,
		// because the creation step below picks left first.
		var sideLeft = side == "left";
		var sideRight = side == "right";
		if (side == "both") {
			sideRight = sideLeft = true;
		}
		var type = node.Attribute["type"];
		var typeShow = type == "show";
		var typeHide = type == "hide";
		var typeActive = type == "active";
		var typeMove = type == "move";

		// Show and hide first remove whoever occupies the named side. A move with exactly one side
		// removes the occupant of the opposite side, so for example a left move clears the right
		// slot to make room.
		if (typeShow || typeHide || (typeMove && sideLeft != sideRight)) {
			// 去り判定
			var exitLeft = !typeMove? sideLeft : sideRight;
			var exitRight = !typeMove? sideRight : sideLeft;
			// Seeding the merge with Return lets it complete even when no animation is added.
			IObservable<Unit> task = Observable.Return(Unit.Default);
			if (exitLeft && LeftCharacter != null) {
				task = Observable.Merge(task, Observable.FromCoroutine(() => ExitCharacter(LeftCharacter, true)));
			}
			if (exitRight && RightCharacter != null) {
				task = Observable.Merge(task, Observable.FromCoroutine(() => ExitCharacter(RightCharacter, false)));
			}
			// Errors from the exit animations are ignored.
			yield return task.StartAsCoroutine(ex => { }, default(CancellationToken));
			if (exitLeft) {
				LeftCharacter = null;
			}
			if (exitRight) {
				RightCharacter = null;
			}
		}

		// Every character not on the named side is dimmed and sent behind.
		if (typeShow || typeActive) {
			if (!sideLeft && LeftCharacter != null) {
				// 後ろに下げる
				LeftCharacter.Texture.color = BackCharacterColor;
				LeftCharacter.Texture.depth = 0;
			}
			if (!sideRight && RightCharacter != null) {
				// 後ろに下げる
				RightCharacter.Texture.color = BackCharacterColor;
				RightCharacter.Texture.depth = 0;
			}
		}

		if (typeShow) {
			// New characters start at their side's anchor position, and EnterCharacter then slides
			// them in from outside.
			var character = NGUITools.AddChild(TalkStage, CharacterPrefab.gameObject).GetComponent<TalkSceneCharacter>();
			if (sideLeft) {
				character.transform.localPosition = character.LeftTransform.localPosition;
				LeftCharacter = character;
			}
			else {
				character.transform.localPosition = character.RightTranform.localPosition;
				RightCharacter = character;
			}
		}
		
		if (typeShow || typeActive) {
			// 画像設定
			var path = node.GetResourcePath();
			if (sideLeft && LeftCharacter != null) {
				// 前に出す
				LeftCharacter.Texture.color = Color.white;
				LeftCharacter.Texture.depth = 1;
				// An empty path keeps the current texture, so "active" without a resource only
				// brings the character forward.
				if (string.IsNullOrEmpty (path)) {
					// パスない場合やらない
				} else {
					LeftCharacter.Texture.mainTexture = mContext.assets.Get(path) as Texture;
					LeftCharacter.Texture.MakePixelPerfect();
				}
			}
			if (sideRight && RightCharacter != null) {
				// 前に出す
				RightCharacter.Texture.color = Color.white;
				RightCharacter.Texture.depth = 1;
				if (string.IsNullOrEmpty (path)) {
					// パスない場合やらない
				} else {
					RightCharacter.Texture.mainTexture = mContext.assets.Get(path) as Texture;
					RightCharacter.Texture.MakePixelPerfect();
				}
			}
		}

		if (typeShow) {
			// 演出開始
			IObservable<Unit> task = Observable.Return(Unit.Default);
			if (sideLeft && LeftCharacter != null) {
				// Enter animations on both sides run in parallel, and the node waits for all of
				// them.
				task = Observable.Merge(task, Observable.FromCoroutine(() => EnterCharacter(LeftCharacter, true)));
			}
			if (sideRight && RightCharacter != null) {
				task = Observable.Merge(task, Observable.FromCoroutine(() => EnterCharacter(RightCharacter, false)));
			}
			yield return task.StartAsCoroutine(default(CancellationToken));
		}

		if (typeMove) {
			// 演出開始
			IObservable<Unit> task = Observable.Return(Unit.Default);
			if (sideLeft && LeftCharacter != null) {
				task = Observable.Merge(task, Observable.FromCoroutine(() => MoveCharacter(LeftCharacter, true)));
			}
			if (sideRight && RightCharacter != null) {
				task = Observable.Merge(task, Observable.FromCoroutine(() => MoveCharacter(RightCharacter, false)));
			}
			yield return task.StartAsCoroutine(default(CancellationToken));

			// 左右入れ替え
			var character = LeftCharacter;
			LeftCharacter = RightCharacter;
			RightCharacter = character;
		}
	}

	IEnumerator ExitCharacter(TalkSceneCharacter target, bool toLeft)
	{
		if (target == null) yield break;
		// 後ろに下げる
		target.Texture.color = BackCharacterColor;
		target.Texture.depth = 0;

		int frame = 0;
		int time = 18;
		float move = 100f;
		while (frame++ < time) {
			// 退場演出
			var t = (float)frame / (float)time;
			// Ease-out curve. At frame 9 of 18, t = 0.5 becomes 0.75, giving alpha 0.25 and an
			// outward offset of 75.
			t = -1f * t * (t - 2f);
			target.Texture.alpha = 1f - t;
			if (toLeft) {
				if (target != null) {
					target.transform.localPosition = (target.LeftTransform.localPosition) + (Vector3.left * (move * t));
				}
			}
			else {
				if (target != null) {
					target.transform.localPosition = (target.RightTranform.localPosition) + (Vector3.right * (move * t));
				}
			}
			// スキップ強制進行時は即終了
			if (!skipToInputName) {
				yield return null;
			}
		}
		if (target == null) yield break;
		// The exited character object is destroyed once the fade-out ends.
		UnityObject.Destroy(target.gameObject);
	}

	IEnumerator EnterCharacter(TalkSceneCharacter target, bool fromLeft)
	{
		// 前に出す
		target.Texture.color = Color.white;
		target.Texture.depth = 1;

		int frame = 0;
		int time = 18; 
		float move = 100f;
		while (frame++ < time) {
			// 登場演出
			var t = (float)frame / (float)time;
			// Ease-in curve. At frame 9, t = 0.25, so alpha is 0.25 and the offset is still 75 of
			// 100.
			t = t * t;
			target.Texture.alpha = t;
			if (fromLeft) {
				if (target != null) {
					target.transform.localPosition = (target.LeftTransform.localPosition) + (Vector3.left * (move *(1f- t)));
				}
			} else {
				if (target != null) {
					target.transform.localPosition = (target.RightTranform.localPosition) + (Vector3.right * (move *(1f- t)));
				}
			}
			// スキップ強制進行時は即終了
			if (!skipToInputName) {
				yield return null;
			}
		}
	}

	IEnumerator MoveCharacter(TalkSceneCharacter target, bool fromLeft)
	{
		int frame = 0;
		int time = 18;
		// The distance between the two anchors. A character on the left slides from the left
		// anchor to RightTranform, and vice versa.
		float move = target.RightTranform.localPosition.x - target.LeftTransform.localPosition.x;
		while (frame++ < time) {
			// 移動演出
			var t = (float)frame / (float)time;
			t = t * t;
			if (fromLeft) {
				target.transform.localPosition = (target.RightTranform.localPosition) + (Vector3.left * (move * (1f - t)));
			}
			else {
				target.transform.localPosition = (target.LeftTransform.localPosition) + (Vector3.right * (move * (1f - t)));
			}
			// スキップ強制進行時は即終了
			if (!skipToInputName) {
				yield return null;
			}
		}
	}

	IEnumerator ProcessParagraph(TalkScenario.TalkScenarioScriptNode node)
	{
		var windowPrefab = NamedWindowPrefab.gameObject;
		// タグ見て Prefab を指定する
		if (node.Attribute.ContainsKey("window") && node.Attribute["window"] == "narration") {
			windowPrefab = NarrationWindowPrefab.gameObject;
		}
		
		var window = NGUITools.AddChild(MessageArea, windowPrefab).GetComponent<TalkSceneMessageWindow>();

		// The window starts collapsed vertically and opens over 6 frames with the same ease-out
		// curve used for exits.
		window.transform.localScale = new Vector3(1f, 0f, 1f);
		if (CurrentWindow != null) {
			// The previous window's top is anchored to the new one, so older windows stack
			// relative to the newest.
			CurrentWindow.Widget.topAnchor.Set(window.transform, 0f, 0f);
			CurrentWindow.Widget.ResetAndUpdateAnchors();
		}
		CurrentWindow = window;

		// 名前貼る
		if (node.Attribute.ContainsKey("name") && window.NameLabel != null) {
			window.NameLabel.text = node.Attribute["name"];
		}

		// 左か右に寄せる
		if (node.Attribute.ContainsKey("window")) {
			if (node.Attribute["window"] == "left" && window.SideLeft != null) {
				window.SideLeft.SetActive(true);
			}
			if (node.Attribute["window"] == "right" && window.SideRight != null) {
				window.SideRight.SetActive(true);
			}
		}

		// Open SE
		SoundManager.Play(SoundID.SE_0018, false, 2);

		int frame = 0;
		int time = 6;
		while (frame++ < time) {
			// 登場演出
			var t = (float)frame / (float)time;
			t = -1f * t * (t - 2f);
			window.transform.localScale = new Vector3(1f, t, 1f);
			// スキップ強制進行時は即終了
			if (!skipToInputName) {
				yield return null;
			}
		}

		// Voice plays only when the node has a resource and the scene is not fast-forwarding.
		if (!string.IsNullOrEmpty(node.GetResourcePath()) && !skipToInputName) {
			// 声だし
			var showIcon = node.Attribute.ContainsKey("icon") && node.Attribute["icon"] == "on";
			var clip = mContext.assets.Get(node.GetResourcePath()) as AudioClip; 
			var handle = SoundManager.Play(clip, false, 2);
			window.SetVoiceClip(clip, showIcon);
			// Only icon voices are tracked. Each one stops the previously tracked voice, while
			// voices without an icon are never stopped this way.
			if (showIcon) {
				// 前のやつ止める
				if (voiceHandle != null) {
					voiceHandle.Stop();
				}

				// 今鳴ってるやつ更新
				this.voiceHandle = handle;

				// 再生ボタン処理
				window.onPlayVoice += this.OnVoiceReplay;
			}
		}

		bool skipMessage = false;
		// Take(1) consumes a single tap, which reveals the full text instead of advancing.
		var cancelToken = TapMessageSubject.Take(1).Subscribe(_ => {
			// メッセージスキップ
			skipMessage = true;
		});

		// Text is typed one character at a time, every 0.03 seconds.
		var textBuilder = new System.Text.StringBuilder();
		var textIterator = node.Text.GetEnumerator();

		// 1文字ずつ再生
		while(textIterator.MoveNext() && !skipMessage) {
			// スキップで即終了
			if (skipToInputName) {
				break;
			}

			// テキストビルダーに今回文字をぶち込む
			char current = textIterator.Current;
			textBuilder.Append(current);

			// ぶち込んだのが開始タグだったら終わりタグまでぶち込む
			if (current == '[') {
				// Bracketed markup such as "[ff0000]" is appended whole in one step, so a partial
				// tag never shows. An unclosed "[" consumes the rest of the text.
				while (textIterator.MoveNext()) {
					textBuilder.Append(textIterator.Current);
					if (textIterator.Current == ']') break;
				}
			}

			// 結果をラベルにつっこむ
			window.MessageLabel.text = textBuilder.ToString();

			// ちょっと時間までち
			yield return new WaitForSeconds(0.03f);
		}
		// 1文字ずつ再生スキップした場合はそのまま全文貼り付けて完了.
		window.MessageLabel.text = node.Text;

		// The tap that skipped typing has already been used. The subject does not replay, so the
		// wait below needs a new tap.
		cancelToken.Dispose();

		// 次へ待機処理開始待機処理開始
		if (window.NextMessageMark != null) {
			window.NextMessageMark.SetActive(true);
		}
		// The node stays on this window until the next tap or until skipping starts.
		var tapMessage = TapMessageSubject.Take(1).ToLazyTask();
		tapMessage.Start();

		// 待機終了後完了
		while (tapMessage.Status == LazyTask.TaskStatus.Running) {
			// スキップで即終了
			if (skipToInputName) {
				break;
			}
			yield return null;
		}

		if (window.NextMessageMark != null) {
			window.NextMessageMark.SetActive(false);
		}
	}

	/// <summary>
	/// A replay from any window stops the currently tracked voice and becomes the new tracked one.
	/// </summary>
	void OnVoiceReplay(SoundManager.SoundHandle handle)
	{
		if (voiceHandle != null) {
			voiceHandle.Stop();
		}
		this.voiceHandle = handle;
	}

	/// <summary>
	/// Only shake_screen is handled. The shake starts without being awaited, so the script
	/// continues at once.
	/// </summary>
	IEnumerator ProcessEffect(TalkScenario.TalkScenarioScriptNode node)
	{
		if (node.Attribute["type"] == "shake_screen") {
			float time = 1f;    // 揺れる秒数
			float power = 5.0f; // 振れ幅
			if (node.Attribute.ContainsKey("t")) {
				// When TryParse fails it sets the value to 0. With t = 0 the shake loop never runs
				// and positions are reset at once.
				float.TryParse(node.Attribute["t"], out time);
			}
			if (node.Attribute.ContainsKey("p")) {
				float.TryParse(node.Attribute["p"], out power);
			}

			this.StartCoroutine(ShakeScreenEffect(time, power));
		}
		yield break;
	}

	IEnumerator ShakeScreenEffect(float time, float power)
	{
		// Each frame applies a new random offset in [-power, power] on every axis. Afterwards both
		// objects are returned to the zero position.
		while (time > 0f) {
			time -= UnityEngine.Time.deltaTime;

			// 振戦再現
			BackgroundTexture.transform.localPosition = TalkStage.transform.localPosition = new Vector3(
				UnityEngine.Random.Range(-power, power),
				UnityEngine.Random.Range(-power, power),
				UnityEngine.Random.Range(-power, power));

			yield return null;
		}

		BackgroundTexture.transform.localPosition = TalkStage.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Handles background, bgm, se and wait. Any other tag does nothing.
	/// </summary>
	IEnumerator ProcessOther(TalkScenario.TalkScenarioScriptNode node, bool isHead)
	{
		switch (node.TagName) {
			case "background": {
					// 背景切り替え
					UIWidget cover = null;
					var time = 1f;
					var color = Color.white;
					color.a = 0f;
					if (!isHead) {
						// A cover placed at the next free depth fades in over one second. For
						// example, after 0.4 s remain is 0.6 and alpha is 0.4.
						cover = NGUITools.AddChild(TalkStage.gameObject, BlackCoverPrefab.gameObject).GetComponent<UIWidget>();
						cover.depth = NGUITools.CalculateNextDepth(TalkStage.gameObject);
						cover.color = color;
						var remain = time;
						while (remain > 0f) {
							remain -= UnityEngine.Time.deltaTime;
							color.a = 1f - (remain / time);
							cover.color = color;
							yield return null;
						}
						// Sets full opacity, because remain can pass below zero.
						cover.color = Color.white;
					}
					// The image is swapped while fully covered. The cover then fades out and is
					// destroyed.
					BackgroundTexture.mainTexture = mContext.assets.Get(node.GetResourcePath()) as Texture;
					BackgroundTexture.MakePixelPerfect();
					if (!isHead) {
						var remain = time;
						while (remain > 0f) {
							remain -= UnityEngine.Time.deltaTime;
							color.a = remain / time;
							cover.color = color;
							yield return null;
						}
						UnityObject.Destroy(cover.gameObject);
					}
					break;
				}
			case "bgm": {
					// BGM変更
					SoundManager.Play(node.Attribute["src"], false, 2);
					break;
				}
			case "se": {
					// SE処理
					SoundManager.Play(node.Attribute["src"], false, 2);
					break;
				}
			case "wait": {
					// 待機処理
					yield return new WaitForSeconds(float.Parse(node.Attribute["t"]));
					break;
				}
		}
	}
}
