/*
 * Collects an eight-character birthday, confirms it in a dialog and registers it with the server
 * through a coroutine, closing the menu when registration succeeds. The state is static. Open
 * stores the open and close callbacks and registers a back-button handler before any scene object
 * exists. Awake later hands the stored open callback to ShopMenuBase, and both close paths pass
 * the stored close callback to ShopMenuBase.Close. mIsReturn records whether the last close came
 * from backing out (true) or from a successful registration (false).
 */
using System;
using System.Collections;
using UnityEngine;

public class AgeConfirmationScene : MonoBehaviour
{
	const int BIRTHDAY_LENGTH = 8;

	[SerializeField] GameObject MessageDialogPrefab;
	[SerializeField] UIInput InputField;
	[SerializeField] string LastCaptionText;
	[Multiline]
	[SerializeField] string LastMessageText;
	[SerializeField] string FraudCaptionText;
	[Multiline]
	[SerializeField] string FraudMessageText;
	[SerializeField] string YesButtonName;
	[SerializeField] string NoButtonName;

	static Action mOnOpen;
	static Action mOnClose;
	static AgeConfirmationScene mScene;

	static bool mIsReturn;

	public static void Open(Action onOpen,Action onClose)
	{
		mOnOpen = onOpen;
		mOnClose = onClose;
		// The back handler finds the scene at tap time because no instance exists yet when Open
		// runs. Its registration handle is chained onto mOnClose, so closing also disposes it.
		var disposables = CommonUI.BackButton.AddCallback(() => UnityEngine.Object.FindObjectOfType<AgeConfirmationScene>().OnClose());
		mOnClose += disposables.Dispose;
		ShopMenuBase.Init(mOnOpen, mScene, "AgeConfirmationScene");
	}


	public static bool GetIsReturn()
	{
		return mIsReturn;
	}


	public void OnClose()
	{
		SoundManager.Play(SoundID.SE_0003);
        mIsReturn = true;
        ShopMenuBase.Close(ref mScene, gameObject, mOnClose);
	}

	public void OnOk()
	{
		SoundManager.Play(SoundID.SE_0002);
		// Only the length is checked here. "1234567" (7 characters) goes straight to the fraud
		// dialog, while eight non-digit characters pass and are rejected later by TryParse in
		// CallGen.
		if (InputField.value.Length == BIRTHDAY_LENGTH)
		{
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
			dialog.SetMessage(LastCaptionText, LastMessageText);
			dialog.AddButton(NoButtonName, null, "red");
			dialog.AddButton(YesButtonName, OnOkYesButton, "bule");

		}
		else
		{
			SetFraudDialog();
		}
	}

	void Awake()
	{
		ShopMenuBase.Open(mOnOpen);
	}

	void OnOkYesButton()
	{
		StartCoroutine(CallGen());
	}

	void SetFraudDialog()
	{
		MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage(FraudCaptionText, FraudMessageText);
		dialog.AddButton(YesButtonName, null, "bule");
	}

	IEnumerator CallGen()
	{
		int birthday;
		if (!int.TryParse(InputField.value, out birthday))
		{
			SetFraudDialog();
			yield break;
		}

		var gen = new WebAPI.Gen.BirthdayRegistration(birthday);
		gen.Call();
		while (!gen.isDone)
		{
			yield return null;
		}

		if (gen.error != null)
		{
			var error = gen.error;
			if (error is WebAPI.WebAPIException)
			{
				int errorCode = ((WebAPI.WebAPIException)error).ErrorCode;
				// Codes 90307 and 90308 show the same fraud dialog as a bad entry. Any other API
				// code, or an error that is not a WebAPIException, goes to the shared error
				// handler, and the scene stays open in every error case.
				switch (errorCode)
				{
					case 90307:
						SetFraudDialog();
						break;
					case 90308:
						SetFraudDialog();
						break;
					default:
						SceneManager.ErrorHandler(gen.error);
						break;
				}
			}
			else
			{
				SceneManager.ErrorHandler(gen.error);
			}

			yield break;
		}

		mIsReturn = false;
        ShopMenuBase.Close(ref mScene, gameObject, mOnClose);
	}
}
