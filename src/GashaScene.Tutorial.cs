using UnityEngine;
using System.Collections;
using System.Linq;
using UniRx;

public partial class GashaScene
{
	/// <summary>
	/// The tutorial's steps on the gasha screen; each visit runs the first one not yet done, with
	/// every other button of the screen and of the footer disabled. DrawGasha and DrawMedalGasha
	/// guide to a draw and are done once the draw has been made ("DrawGasha", from
	/// GashaMovieSceneContext); NavigatePartyEdit guides to the character menu and is done when
	/// this screen is left ("Unload"); EndComment ends the tutorial here and gives the screen back.
	/// </summary>
	private IEnumerator TutorialRoutine()
	{
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(false);
		var uiContents = GetComponentsInChildren<Collider>();
		foreach (var ui in uiContents) ui.enabled = false;

		// ガシャを引く (鬼呪石)
		if (!TutorialController.IsFinished(TutorialFlag.DrawGasha))
		{
			yield return DrawGashaTutorialRoutine(TutorialFlag.DrawGasha, Gasha.CostType.Stone);
			yield break;
		}

		// 部隊編成へ誘導
		if (!TutorialController.IsFinished(TutorialFlag.NavigatePartyEdit))
		{
			var characterButton = CommonUI.Instance.Footer.CharacterButton;
			using (TutorialController.ShowGuideAllow(characterButton.transform.localPosition + new Vector3(0, 52, 0)))
			{
				characterButton.GetComponent<Collider>().enabled = true;
				yield return TutorialController.WaitFor("Unload").StartAsCoroutine();
			}

			yield return SendFinishFlagRoutine(TutorialFlag.NavigatePartyEdit);
			yield break;
		}

		// ガシャを引く (メダル)
		if (!TutorialController.IsFinished(TutorialFlag.DrawMedalGasha))
		{
			yield return DrawGashaTutorialRoutine(TutorialFlag.DrawMedalGasha, Gasha.CostType.Medal);
			yield break;
		}

		//　チュートリアル終了
		if (!TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			yield return SendFinishFlagRoutine(TutorialFlag.EndComment);
		}

		foreach (var ui in uiContents) ui.enabled = true;
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);
	}

	/// <summary>
	/// Shows the page of the first button that costs costType (the current page's first button
	/// when none does) and guides to that button. The routine goes on over the scene change: it
	/// sends flag once GashaMovieSceneContext has made the draw.
	/// </summary>
	private IEnumerator DrawGashaTutorialRoutine(TutorialFlag flag, Gasha.CostType costType)
	{
		var buttonData = mContext.GashaList.SelectMany(x => x.Buttons).FirstOrDefault(x => x.CostType == costType)
			?? mContext.GashaList.Find(x => x.ScreenID == currentScreen).Buttons[0];
		GashaViewContainer.GetComponent<UICenterOnChild>().CenterOn(mViewTable[buttonData.Gasha.ScreenID].transform);

		var target = mButtonTable[buttonData.GashaID];
		// The guide icon lives under the overlay, so the button's position is taken in its space.
		using (TutorialController.ShowGuideAllow(
			CommonUI.Instance.Overlay.transform.InverseTransformPoint(target.transform.position) + new Vector3(0, 48, 0)))
		{
			target.Texture.GetComponent<Collider>().enabled = true;
			yield return TutorialController.WaitFor("TapGashaButton").StartAsCoroutine();
		}

		yield return TutorialController.WaitFor("DrawGasha").StartAsCoroutine();
		yield return SendFinishFlagRoutine(flag);
	}

	private IEnumerator SendFinishFlagRoutine(TutorialFlag flag)
	{
		var sendFlag = TutorialController.SendFinishFlag(flag).ToLazyTask();
		yield return sendFlag.Start();
		// Flag send failure is rethrown so the error handler sees it rather than the flow
		// silently continuing.
		if (sendFlag.Exception != null) throw sendFlag.Exception;
	}
}
