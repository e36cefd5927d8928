using System.Collections;
using UniRx;
using UnityEngine;

public partial class LobbyPvpScene
{
	/// <summary>
	/// First visit: the lobby slides, then the player is led to build the PvP team. The team edit
	/// scene sends SlideshowLobby when the team is saved and comes back here, where
	/// EntryTutorialRoutine follows. Leaving the guided path ends the guide; the next visit starts
	/// it again.
	/// </summary>
	private IEnumerator TutorialRoutine()
	{
		SetButtonsColliderEnabled(false);

		yield return TutorialController.ShowSlideShow("80-1", 7).StartAsCoroutine();
		yield return ShowMessageSequence(
			"ここは「日本帝鬼軍・特務演習」のロビーです。",
			"演習に参加するには、キャラクター５体で編成された専用の特務部隊が必要です。"
		).StartAsCoroutine();

		// 特務部隊編成へ誘導
		// The scene change is listened for from before the tap, so it can't pass unseen.
		var entered = WaitForSceneChange().ToLazyTask();
		entered.Start();
		Buttons.EditTeam.GetComponent<Collider>().enabled = true;
		using (TutorialController.ShowGuideAllow(GetGuidePosition(Buttons.EditTeam)))
		using (ShowMessage("「特務部隊編成」をタップしましょう。"))
		{
			yield return TutorialController.WaitFor("EditTeam").StartAsCoroutine();
		}
		// The team edit scenes cover the footer on their own.
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);

		while (!entered.IsCompleted) yield return null;
		if (entered.Result != "PartyEditPvpScene") yield break;

		// まとめて選択
		var step = WaitForTrigger("SelectBand", "PartyEditPvpScene", "「まとめて選択」で部隊に入れるキャラクターを５体選びましょう。").ToLazyTask();
		yield return step.Start();
		if (!step.Result) yield break;

		// The band select scene comes back to the team edit scene.
		entered = WaitForSceneChange().Where(x => x != "PartyBandSelectPvpScene").Take(1).ToLazyTask();
		yield return entered.Start();
		if (entered.Result != "PartyEditPvpScene") yield break;

		// 部隊決定
		step = WaitForTrigger("FixTeam", "PartyEditPvpScene", "編成できたら「戻る」で部隊を決定しましょう。").ToLazyTask();
		yield return step.Start();
		if (!step.Result) yield break;

		// リーダー決定。中断(InterruptFixTeam)はマイページへの遷移で終わる
		step = WaitForTrigger("FixLeader", "PartyEditPvpScene", "部隊のリーダーを選んで「OK」をタップしましょう。").ToLazyTask();
		yield return step.Start();
	}

	/// <summary>
	/// Once the team is built: the player is led to Entry and then to challenge a rival. The
	/// opponent selection sends SlideshowPvpEntry on the first challenge, and the battle shows its
	/// own slides and sends SlideshowPvp1.
	/// </summary>
	private IEnumerator EntryTutorialRoutine()
	{
		SetButtonsColliderEnabled(false);

		if (!TutorialController.IsFinished(TutorialFlag.SlideshowPvpEntry))
		{
			Tutorial.FinishEntry.gameObject.SetActive(true);
			yield return ShowMessageSequence(
				"特務部隊の編成が完了し、演習へのエントリーが済みました。",
				"さっそく他の部隊と対戦してみましょう。"
			).StartAsCoroutine();
			Tutorial.FinishEntry.gameObject.SetActive(false);

			yield return TutorialController.ShowSlideShow("81-1", 1).StartAsCoroutine();
		}

		// エントリーへ誘導
		var entered = WaitForSceneChange().ToLazyTask();
		entered.Start();
		Buttons.Entry.GetComponent<Collider>().enabled = true;
		using (TutorialController.ShowGuideAllow(GetGuidePosition(Buttons.Entry)))
		using (ShowMessage("「エントリー」をタップしましょう。"))
		{
			yield return TutorialController.WaitFor("Entry").StartAsCoroutine();
		}
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);

		while (!entered.IsCompleted) yield return null;
		if (entered.Result != "OpponentSelectionPvpScene") yield break;

		// 対戦相手の選択
		var step = WaitForTrigger("Challenge", "OpponentSelectionPvpScene", "対戦相手を選んで「挑戦」をタップしましょう。").ToLazyTask();
		yield return step.Start();
	}

	/// <summary>
	/// Turns the lobby's buttons and the footer's on or off; the guide turns on only its target.
	/// </summary>
	private void SetButtonsColliderEnabled(bool enabled)
	{
		foreach (var button in new[] { Buttons.Back, Buttons.Entry, Buttons.Record, Buttons.Help, Buttons.Reward, Buttons.Ranking, Buttons.EditTeam, Buttons.History })
		{
			button.GetComponent<Collider>().enabled = enabled;
		}
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(enabled);
	}

	/// <summary>
	/// Just above the button, in the space of the overlay that holds the guide icons.
	/// </summary>
	private static Vector3 GetGuidePosition(UIButton button)
	{
		return CommonUI.Instance.Overlay.transform.InverseTransformPoint(button.transform.position) + new Vector3(0, 52, 0);
	}

	/// <summary>
	/// The name of the next scene entered.
	/// </summary>
	private static IObservable<string> WaitForSceneChange()
	{
		return SceneManager.ChangeSceneEventDispatcher.Take(1);
	}

	/// <summary>
	/// Shows the message until the trigger comes (true) or a scene other than sceneName is entered
	/// first (false).
	/// </summary>
	private IObservable<bool> WaitForTrigger(string key, string sceneName, string message)
	{
		return Observable.Defer(() =>
		{
			var messageToken = ShowMessage(message);
			return Observable.Merge(
					TutorialController.WaitFor(key).Select(_ => true),
					SceneManager.ChangeSceneEventDispatcher.Where(x => x != sceneName).Select(_ => false))
				.Take(1)
				.Finally(messageToken.Dispose);
		});
	}
}
