/*
 * Handles back on the confirm page: it closes the page and reopens support selection. When
 * selection closes, it either shows the quest page or rebuilds the confirm page with the same
 * info.
 */
using System;
using UnityEngine;

/// <summary>
/// クエスト挑戦確認ページ: ページを閉じる
/// </summary>
public class QuestConfirmReturn : MonoBehaviour
{
	[SerializeField] GameObject Quest = null;
	[SerializeField] QuestConfirm Confirm = null;

	private IDisposable token;

	void OnEnable()
	{
		// The back button gets this handler only after the tutorial's end comment.
		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			token = CommonUI.BackButton.AddCallback(OnClick, true);
		}
	}

	void OnDisable()
	{
		if (this.token != null)
		{
			this.token.Dispose();
		}
	}

	void OnClick()
	{
		SoundManager.Play(SoundID.SE_0003, false);
		Confirm.Delete();
		Confirm.info.supportSelectionScene.isConnect = false;
		SupportSelectionScene.Open(delegate
		{
		}, delegate
		{
			if (Confirm.info.supportSelectionScene.isReturn)
			{
				Quest.SetActive(true);
			}
			else
			{
				Confirm.Create(Confirm.info);
				Quest.SetActive(false);
			}
		});
	}
}
