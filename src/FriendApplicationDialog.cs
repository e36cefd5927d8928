/*
 * Confirms a friend application to one player. Init stores the target player id and the manager
 * that holds pending friends, and fills the banner. OnTapOk hides the window and runs a coroutine
 * that sends the request and polls it every frame. On success it opens a completion message and
 * replaces the manager's pending data with the response. Known server error codes each open a
 * message dialog with their own caption and text pair, and other API errors go to the scene error
 * handler.
 */
using System.Collections;
using UnityEngine;

public class FriendApplicationDialog : MonoBehaviour {
	[SerializeField]
	private FriendBanner Banner;
	[SerializeField]
	private GameObject Window;
	[SerializeField]
	private GameObject MessageDialogPrefab;

	[SerializeField]
	private string FriendPendingCaption;
	[Multiline]
	[SerializeField]
	private string FriendPendingMessage;

	[SerializeField]
	private string FriendFellowCaption;
	[Multiline]
	[SerializeField]
	private string FriendFellowMessage;

	[SerializeField]
	private string FriendApplicationLimitCaption;
	[Multiline]
	[SerializeField]
	private string FriendApplicationLimitMessage;

	[SerializeField]
	private string ApplicationCompletionCaption;
	[Multiline]
	[SerializeField]
	private string ApplicationCompletionMessagge;

	[SerializeField]
	private string ApprovalPendingLimitCaption;
	[SerializeField, Multiline]
	private string ApprovalPendingLimitMessage;

	[SerializeField]
	private string MyFriendLimitCaption;
	[SerializeField, Multiline]
	private string MyFriendLimitMessage;

	[SerializeField]
	private string OpponentFriendLimitCaption;
	[SerializeField, Multiline]
	private string OpponentFriendLimitMessage;

	[SerializeField]
	private string YesButtonName;

	/// <summary>
	/// Set by Init and read by CallGen, so Init has to run before OnTapOk; it stays 0 if Init never
	/// ran.
	/// </summary>
	private int mFriendPlayerId;
	/// <summary>
	/// Gets gen.result as its friendPending value after a successful application.
	/// </summary>
	private FriendInfoManager mFriendInfoManager;


	/// <summary>
	/// The result is only passed on to the banner; the id and manager are kept for the request in
	/// CallGen.
	/// </summary>
	public void Init(
		WebAPI.Gen.FriendManager.FriendManagerResponse.Result result,
		int friendPlayerId,
		Data.Gen.MstCardInfo cardInfo,
		Texture iconTexture,
		FriendInfoManager friendInfoManager
	) {
		mFriendPlayerId = friendPlayerId;
		mFriendInfoManager = friendInfoManager;

		Banner.Init(friendPlayerId, result, cardInfo, iconTexture);
	}

	public void OnTapOk() {
		SoundManager.Play(SoundID.SE_0002, false, 2);

		// Only the window is hidden, not destroyed, so this component stays alive while its
		// coroutine runs; Destroy at the end of CallGen removes it.
		Window.SetActive(false);

		StartCoroutine(CallGen());
	}

	public void OnTapCancel() {
		SoundManager.Play(SoundID.SE_0003, false, 2);
		Destroy(gameObject);
	}

	IEnumerator CallGen() {
		// The call runs asynchronously and is polled below until isDone.
		var gen = new WebAPI.Gen.FriendManager(mFriendPlayerId, 1);
		gen.Call();

		while (!gen.isDone) { yield return null; }

		if (gen.error != null) {
			var e = gen.error;

			// Only API exceptions carry an error code; any other error is rethrown, which ends the
			// coroutine before the Destroy call below.
			if (e is WebAPI.WebAPIException) {
				var code = ((WebAPI.WebAPIException)e).ErrorCode;

				// Each listed code opens one message dialog with the matching caption and message
				// fields; any other code goes to the shared scene error handler.
				switch (code) {
				case 91202:
					SetFriendPending();
					break;
				case 91203:
					SetFriendFellow();
					break;
				case 91207:
					SetMyFriendLimit();
					break;
				case 91208:
					SetOpponentFriendLimit();
					break;
				case 91209:
					SetFriendApplicationLimit();
					break;
				case 91210:
					SetApprovalPendingLimit();
					break;
				default:
					SceneManager.ErrorHandler(gen.error);
					break;
				}
			}
			else {
				throw gen.error;
			}
		}
		else {
			var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
			dialog.SetMessage(ApplicationCompletionCaption, ApplicationCompletionMessagge);
			dialog.AddButton(YesButtonName, null, "bule");
			// The completion dialog opens first, then the manager's pending data is replaced with
			// the response.
			mFriendInfoManager.friendPending = gen.result;
		}

		// Reached after success and after every API error code, so the confirmation closes whether
		// the application went through or not.
		Destroy(gameObject);
	}

	/// <summary>
	/// The six Set methods share one shape: open a dialog from MessageDialogPrefab, set a caption
	/// and message pair, and add a single YesButtonName button with no callback.
	/// </summary>
	void SetFriendPending() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(FriendPendingCaption, FriendPendingMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	void SetFriendFellow() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(FriendFellowCaption, FriendFellowMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	void SetFriendApplicationLimit() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(FriendApplicationLimitCaption, FriendApplicationLimitMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	void SetApprovalPendingLimit() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(ApprovalPendingLimitCaption, ApprovalPendingLimitMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	void SetMyFriendLimit() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(MyFriendLimitCaption, MyFriendLimitMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	void SetOpponentFriendLimit() {
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(OpponentFriendLimitCaption, OpponentFriendLimitMessage);
		dialog.AddButton(YesButtonName, null, "bule");
	}
}
