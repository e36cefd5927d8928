/*
 * Drives a two-state screen. Init shows the create view and hides the code view. A tap on the
 * create button calls the CreateTransferCode web API behind a loading indicator. On success, the
 * player ID, the returned transfer code and its formatted time limit fill the labels and the two
 * views swap. On failure, one specific error code opens a fixed dialog and any other error goes to
 * the scene manager's error handler. Back returns to the data transfer menu.
 */
using UnityEngine;
using System.Collections;
using System;
using UniRx;

public class DataTransferCodeCreateScene : MonoBehaviour, IScene, IScene<DataTransferCodeCreateSceneContext> 
{
	public Transform CreateView;
	public UILabel NoticeText;
	public UIButton CreateButton;

	public Transform CodeView;
	public UILabel UserIDLabel;
	public UILabel TransferCodeLabel;
	public UILabel CodeTimeLimitLabel;

	public UIButton BackButton;

	/// <summary>
	/// The context type has no members beyond PreLoad, so nothing is read from it here.
	/// </summary>
	public void SetContext(DataTransferCodeCreateSceneContext context) 
	{
	}

	public IEnumerator Init()
	{
		CreateView.gameObject.SetActive(true);
		CreateButton.gameObject.SetActive(true);
		CodeView.gameObject.SetActive(false);

		EventDelegate.Set(BackButton.onClick, OnTapBackButton);
		EventDelegate.Set(CreateButton.onClick, OnTapCreateButton);

		// CommonUI's back button routes to the same handler as the on-screen back button, so both
		// play the same sound and lead to the same scene.
		CommonUI.BackButton.AddCallback(OnTapBackButton, true);
		
		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		yield break;
	}
	
	void OnTapBackButton()
	{
        SoundManager.Play(SoundID.SE_0003, false, 2);
        SceneManager.ChangeScene("DataTransferMenuScene");
	}

	void OnTapCreateButton()
	{
        SoundManager.Play(SoundID.SE_0002, false, 2);
        var dialog = CommonUI.ShowLoadingIndicator(false);
		
		var api = new WebAPI.Gen.CreateTransferCode();
		api.Call();
		
		// Finally disposes the loading indicator whether the call succeeds or fails, so it cannot
		// be left on screen.
		api.ToObservable()
			.Finally(dialog.Dispose)
			.Subscribe(response =>
			{
				UserIDLabel.text = string.Format("{0}", PlayerData.PlayerId);
				TransferCodeLabel.text = string.Format("{0}", response.transfer_code);
				
				// The server's time limit string is parsed and then reformatted with the
				// yyyy/MM/dd HH:mm pattern, which gives a zero-padded date and a 24-hour time.
				var timelimit = DateTime.Parse(response.time_limit);
				CodeTimeLimitLabel.text = string.Format("コードの有効期限は{0}です。", timelimit.ToString("yyyy/MM/dd HH:mm"));
				
				CreateView.gameObject.SetActive(false);
				CreateButton.gameObject.SetActive(false);
				CodeView.gameObject.SetActive(true);
			}, ex =>
			{
				var webApiException = ex as WebAPI.WebAPIException;
				// Only a WebAPIException with code 91607 gets its own dialog; other web API errors
				// and non-web exceptions fall through to the shared handler.
				if (webApiException != null && webApiException.ErrorCode == 91607)
				{
					CommonUI.OpenErrorDialog("１日にデータを引き継げる上限回数に達しました。\n午前４時を過ぎると、再び引継ぎコードが発行できるようになります。", "OK", null);
				}
				else
				{
					SceneManager.ErrorHandler(ex);
				}
			});
	}
}
