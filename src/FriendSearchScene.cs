/*
 * Looks up a player by a typed numeric id and offers a friend application. Open stores the open
 * and close callbacks in static fields, registers a back-button callback whose disposal is chained
 * onto the close callback, and hands setup to ShopMenuBase. Awake finds the FriendScene and opens
 * the menu. OnSearch runs CallGen, which parses the input and queries the server. It then opens a
 * FriendApplicationDialog for the found player or shows a not-found or same-id message.
 */
using System;
using System.Collections;
using UnityEngine;

public class FriendSearchScene : MonoBehaviour {
	[SerializeField]
	private GameObject FriendApplicationDialog;

	[SerializeField]
	private UIInput InputField;

	[SerializeField]
	private GameObject MessageDialogPrefab;

	[SerializeField]
	private string NotExistIdCaption;
	[SerializeField, Multiline]
	private string NotExistIdMessage;
	[SerializeField]
	private string SameIdCaption;
	[Multiline]
	[SerializeField]
	private string SameIdMessage;
	[SerializeField]
	private string YesButtonName;

	/// <summary>
	/// Static because Open runs before any instance exists; Awake and OnClose read them later.
	/// </summary>
	private static Action mOnOpen;
	private static Action mOnClose;
	private static FriendSearchScene mScene;

	private FriendScene mFriendScene;

	public static void Open(Action onOpen, Action onClose) {
		mOnOpen = onOpen;
		mOnClose = onClose;

		// The lambda finds the live scene when the back button is pressed, since no instance
		// exists yet when Open runs.
		var back = CommonUI.BackButton.AddCallback(
			() => FindObjectOfType<FriendSearchScene>().OnClose(),
			true);

		// Appending Dispose means that closing the scene also removes the back-button callback.
		mOnClose += back.Dispose;

		ShopMenuBase.Init<FriendSearchScene>(
			mOnOpen,
			mScene,
			"FriendSearchScene");
	}

	/// <summary>閉じるボタンイベント</summary>
	public void OnClose() {
		SoundManager.Play(SoundID.SE_0003, false, 2);
		ShopMenuBase.Close<FriendSearchScene>(
			ref mScene,
			gameObject,
			mOnClose);
	}

	public void OnSearch() {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		StartCoroutine(CallGen());
	}


	void Awake() {
		// Requires an object named FriendScene in the hierarchy; its friendInfoManager is passed
		// on to each application dialog.
		mFriendScene = GameObject.Find("FriendScene").GetComponent<FriendScene>();

		ShopMenuBase.Open(mOnOpen);
	}

	IEnumerator CallGen() {
		using (CommonUI.ShowLoadingIndicator()) {
			int friendPlayerId;
			// Empty or non-numeric input, e.g. "12a", never reaches the server and shows the
			// not-found message instead.
			if (int.TryParse(InputField.value, out friendPlayerId)) {
				var gen = new WebAPI.Gen.FriendManager(friendPlayerId, 6);
				gen.Call();

				while (!gen.isDone) { yield return null; }

				InputField.value = string.Empty;

				if (gen.error != null) {
					var e = gen.error;

					if (e is WebAPI.WebAPIException) {
						var code = ((WebAPI.WebAPIException)e).ErrorCode;

						// Codes 91212 and 91204 share the same-id message.
						switch (code) {
						case 91213:
							SetNotExistId();
							break;
						case 91212:
						case 91204:
							SetSameId();
							break;
						default:
							SceneManager.ErrorHandler(gen.error);
							break;
						}
					}
					else {
						SceneManager.ErrorHandler(gen.error);
					}
				}
				else {
					var result = gen.result;

					if (result != null) {
						// Only the first key is used: break leaves the loop and the using block
						// after that dialog opens, so the loader is disposed once the texture has
						// been fetched.
						foreach (var friend in result.result.Keys) {
							var data = result.result[friend];
							Data.Gen.MstCardInfo info;

							using (var assetLoader = new AssetLoader()) {
								info = MasterData.Get<Data.Gen.MstCardInfo>(data.leader_card_id.ToString());
								var iconPath = info.GetIconPath();
								assetLoader.Add(iconPath);
								assetLoader.Load();

								while (!assetLoader.isDone) { yield return null; }

								var dialog = CommonUI.OpenDialog(this.FriendApplicationDialog).GetComponent<FriendApplicationDialog>();
								var texture = (Texture)assetLoader.Get(iconPath);
								var id = 0;
								// The key is a string; if it isn't numeric, TryParse leaves id at
								// 0.
								int.TryParse(friend, out id);
								dialog.Init(result.result, id, info, texture, mFriendScene.friendInfoManager);
								break;
							}
						}
					}
				}
			}
			else {
				SetNotExistId();
			}
		}

		// Clears the field again after the loading indicator closes; this also covers the
		// parse-failure path, which skips the clear above.
		InputField.value = string.Empty;
	}

	void SetSameId() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(SameIdCaption, SameIdMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	void SetNotExistId() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(NotExistIdCaption, NotExistIdMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}
}
