/*
 * Preloads the PvP lobby as a coroutine. It fetches the player's PvP mypage data and handles known
 * API error codes by showing a blocking dialog and switching to the mypage scene. Otherwise it
 * fetches ranking data with the returned pvp id. Mypage data is stored and passed to
 * PlayerDataManager.SetPvpParty. Ranking data is kept only when its request has no error, so
 * RankingData can stay null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using WebAPI.Gen;

public class LobbyPvpSceneContext : ISceneContext
{
	public LobbyPvpSceneContext() {}

	public GetPvpMypageData.GetPvpMypageDataResponse.MypageData MypageData { get; private set; }

	public GetPvpRankingData.GetPvpRankingDataResponse RankingData { get; private set; }

	public IEnumerator PreLoad()
	{
		GetPvpMypageData api = new GetPvpMypageData();
		api.Call();
		while (!api.isDone) yield return null;
		// Errors that are not WebAPIException are rethrown. Codes 100001, 100002 and 100027 show a
		// dialog, change scene and end the coroutine without setting MypageData. Code 100028 falls
		// through to the ranking request, and any other code is rethrown.
		if (api.error != null)
		{
			var codeError = api.error as WebAPI.WebAPIException;
			if (codeError == null) throw api.error;
			switch (codeError.ErrorCode)
			{
				case 100001:
				case 100002:
					// The dialog coroutine is wrapped as an observable and yielded, so the scene
					// change waits until the player closes the dialog.
					yield return ShowDialog("お知らせ", "現在、大会の開催期間外です。\nはじめて「日本帝鬼軍・特務演習」を遊ぶ場合は、大会開催期間中のエントリーが必要です。\n\n次回の開催をお楽しみに！").ToObservable().StartAsCoroutine();
					SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
					yield break;
				case 100027:
					yield return ShowNoEntryDialog().ToObservable().StartAsCoroutine();
					SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
					yield break;
				case 100028:
					break;
				default:
					throw api.error;
			}
		}

		GetPvpRankingData getRankingData = new GetPvpRankingData(api.result.mypage_data.pvp_id);
		getRankingData.Call();
		while (!getRankingData.isDone) yield return null;

		MypageData = api.result.mypage_data;
		// A failed ranking request does not stop loading; RankingData simply keeps its earlier
		// value.
		if (getRankingData.error == null) {
			RankingData = getRankingData.result;
		}

		PlayerDataManager.SetPvpParty(MypageData);
	}

	/// <summary>
	/// はじめて遊ぶときのエラーダイアログ
	/// </summary>
	private IEnumerator ShowDialog(string caption, string message)
	{
		// closed is set by the dialog's close callback, and the loop at the end polls it each
		// frame so callers can yield until the dialog is dismissed.
		bool closed = false;
		var dialog = CommonUI.OpenDialog(
			CommonUI.Instance.MessageDialogPrefab.gameObject,
			() => closed = true,
			true
		).GetComponent<MessageDialog>();
		dialog.ModalCover.gameObject.SetActive(true);
		dialog.SetMessage(caption, message);
		dialog.AddButton("OK", dialog.Close, "bule");
		// Registers an empty back-button callback while the dialog is open.
		CommonUI.BackButton.AddCallback(delegate() {}, false);
		while (!closed) yield return null;
	}

	/// <summary>
	/// Same pattern as ShowDialog with a fixed notice text, used for error code 100027.
	/// </summary>
	private IEnumerator ShowNoEntryDialog()
	{
		bool closed = false;
		var dialog = CommonUI.OpenDialog(
			CommonUI.Instance.MessageDialogPrefab.gameObject,
			() => closed = true,
			true
		).GetComponent<MessageDialog>();
		dialog.ModalCover.gameObject.SetActive(true);
		dialog.SetMessage("お知らせ", "現在、一時的にプレイできない状態となっております。\n\n大変申し訳ございませんが、再開までしばらくお待ちください。\n\nOKボタンをタップすると、マイページに戻ります。");
		dialog.AddButton("OK", dialog.Close, "bule");
		CommonUI.BackButton.AddCallback(delegate() {}, false);
		while (!closed) yield return null;
	}
}
