/*
 * Runs the character menu, where each button plays a sound and switches to a character-related
 * scene with a context that inherits this scene's assets. Init starts a tutorial coroutine if the
 * party-edit tutorial is unfinished. It plays a voice line and registers the back button only once
 * the end-comment tutorial step is done. The tutorial coroutine locks the footer and the menu
 * buttons, then follows the player across scene changes. It unlocks one guided control at a time
 * and waits for named triggers before reporting completion to the server.
 */
using UnityEngine;

using System;
using System.Collections;
using Data.Player;
using UniRx;
using UniLinq;

/// <summary>
/// Context for the menu scene, built from the previous character scene so its loaded assets are
/// reused.
/// </summary>
public class CharacterMenuSceneContext : CharacterSceneContextBase
{
	public CharacterMenuSceneContext(CharacterSceneContextBase prev)
	{
		InheritAssetsFrom(prev);
	}
}

public class CharacterMenuScene
	: MonoBehaviour
	, IScene, IScene<CharacterMenuSceneContext>
{
	private CharacterMenuSceneContext mContext;

	public UIButton PartyEditButton;
	public UIButton GrowthButton;
	public UIButton LimitBreakButton;
	public UIButton SellButton;
	public UIButton ListButton;
	public UIButton BackButton;

	public void SetContext(CharacterMenuSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		if (!TutorialController.IsFinished(TutorialFlag.PartyEdit))
		{
			// The tutorial runs as an observable so it continues across scene changes, and any
			// exception it throws is sent to SceneManager.ErrorHandler.
			Observable.ToObservable(TutorialRoutine(), false).Subscribe(_ => { }, ex => SceneManager.ErrorHandler(ex));
		}

		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			SoundManager.Play(SystemVoiceID.v_006_007_001, true, 1);
		}

		// バックボタンのタップをListenerに登録
		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			// Before the end-comment step is finished, the back button has no callback from this
			// scene.
			CommonUI.BackButton.AddCallback(OnTapBack);
		}

		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		mContext.Dispose();
		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		SceneManager.ChangeScene("MypageScene", new MypageSceneContext());
	}

	public void OnTapEditParty()
	{
		// Fires the trigger that the tutorial coroutine waits on before it follows the player into
		// the party-edit scene.
		TutorialController.Trigger("TapPartyEdit");
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("PartyEditScene", new PartyEditSceneContext(mContext));
	}

	public void OnTapGrow()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("CharacterGrowSelectScene", new CharacterGrowSelectSceneContext(mContext));
	}

	public void OnTapLimitBreak()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("LimitBreakSelectBaseScene", new LimitBreakSelectBaseSceneContext(mContext));
	}

	public void OnTapSell()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("CharacterSellScene", new CharacterSellSceneContext(mContext));
	}

	public void OnTapList()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("CharacterListScene", new CharacterListSceneContext(mContext));
	}

	/// <summary>
	/// Disables the footer and all six menu button colliders, so only the control that the guide
	/// arrow points at can be tapped. Each step enables one collider and waits for a named trigger
	/// or scene change.
	/// </summary>
	private IEnumerator TutorialRoutine()
	{
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(false);
		var uiContents = new[] { PartyEditButton.GetComponent<Collider>(), GrowthButton.GetComponent<Collider>(), LimitBreakButton.GetComponent<Collider>(),
			SellButton.GetComponent<Collider>(), ListButton.GetComponent<Collider>(), BackButton.GetComponent<Collider>() };
		foreach (var ui in uiContents) ui.enabled = false;

		// パーティ編集
		if (!TutorialController.IsFinished(TutorialFlag.PartyEdit))
		{
			// パーティ編集
			using (TutorialController.ShowGuideAllow(new Vector3(0, 356, 0)))
			{
				PartyEditButton.GetComponent<Collider>().enabled = true;
				yield return TutorialController.WaitFor("TapPartyEdit").StartAsCoroutine();
			}

			// キャラを三体追加して戻ってくる
			var mainParty = PlayerData.Status.GetMainParty();
			// Fills the main party with the three lowest-Id cards other than the leader. At least
			// three such cards must exist, or indexing addMember throws.
			var addMember = PlayerData.Card.Values.Where(x => x.Id != mainParty.Leader).OrderBy(x => x.Id).Take(3).ToList();
			mainParty.Member1 = addMember[0].Id;
			mainParty.Member2 = addMember[1].Id;
			mainParty.Member3 = addMember[2].Id;

			// Waits until the scene-change event reports PartyEditScene, because the objects found
			// next live in that scene.
			yield return SceneManager.ChangeSceneEventDispatcher.Where(x => x == "PartyEditScene").Take(1).StartAsCoroutine();

			var editScene = FindObjectOfType<PartyEditScene>();
			foreach (var ui in editScene.GetComponentsInChildren<Collider>()) ui.enabled = false;
			using (TutorialController.ShowGuideAllow(new Vector3(288, 262, 0)))
			{
				// メンバー選択
				var target = editScene.GetComponentsInChildren<PartyEditSceneSelectorColumn>().ElementAt(4);
				target.Icon.GetComponent<Collider>().enabled = true;
				// ドラッグスクロールを消す
				Destroy(target.Icon.GetComponent<UIDragScrollView>());
				yield return TutorialController.WaitFor("SelectMember").StartAsCoroutine();
			}

			yield return SceneManager.ChangeSceneEventDispatcher.Where(x => x == "PartyMemberSelectScene").Take(1).StartAsCoroutine();

			var memberScene = FindObjectOfType<PartyMemberSelectScene>();
			foreach (var ui in memberScene.GetComponentsInChildren<Collider>()) ui.enabled = false;
			var targetCard = memberScene.GetComponentsInChildren<PlayerCardIcon>().Last();
			// The guide arrow is placed 48 units above the target card, with the card's world
			// position converted into the UIRoot's local space.
			using (TutorialController.ShowGuideAllow(
				memberScene.GetComponentInChildren<UIRoot>().transform.InverseTransformPoint(targetCard.transform.position) + new Vector3(0, 48, 0)
				))
			{
				targetCard.GetComponent<Collider>().enabled = true;
				// 長押し削除
				Destroy(targetCard.GetComponent<UILongPress>());
				yield return TutorialController.WaitFor("FixMember").StartAsCoroutine();
			}

			//　チュートリアル終了
			var sendFlag = TutorialController.SendFinishFlag(TutorialFlag.PartyEdit).ToLazyTask();
			// The result is waited for and then checked. Rethrowing passes a failed flag send to
			// the coroutine's error handler instead of carrying on.
			yield return sendFlag.Start();
			if (sendFlag.Exception != null) throw sendFlag.Exception;

			// Waits for the return to the party-edit scene after the member selection, then locks
			// that scene again.
			yield return SceneManager.ChangeSceneEventDispatcher.Where(x => x == "PartyEditScene").Take(1).StartAsCoroutine();

			editScene = FindObjectOfType<PartyEditScene>();
			foreach (var ui in editScene.GetComponentsInChildren<Collider>()) ui.enabled = false;
			using (TutorialController.ShowGuideAllow(CommonUI.Instance.Footer.QuestButton.transform.localPosition + new Vector3(0, 52, 0)))
			{
				CommonUI.Instance.Footer.QuestButton.GetComponent<Collider>().enabled = true;
				// Any scene change ends this step, because only the quest footer button is
				// enabled.
				yield return SceneManager.ChangeSceneEventDispatcher.Take(1).StartAsCoroutine();
			}
		}

		CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);
	}
}
