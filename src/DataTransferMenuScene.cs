/*
 * Data transfer menu that routes to three scenes. The help and code creation scenes are each
 * opened with a new empty context, and back leads to the option menu.
 */
using UnityEngine;
using System.Collections;

public class DataTransferMenuScene : MonoBehaviour, IScene
{
	public UIButton DataTransferHelpButton;
	public UIButton DataTransferButton;
	public UIButton BackButton;
	
	public IEnumerator Init()
	{
		EventDelegate.Set(DataTransferHelpButton.onClick, OnTapDataTransferHelpButton);
		EventDelegate.Set(DataTransferButton.onClick, OnTapDataTransferButton);
		EventDelegate.Set(BackButton.onClick, OnTapBackButton);
		// The CommonUI back button reuses the same handler, so both back paths play the same sound
		// and return to the option menu.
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
	
	void OnTapDataTransferHelpButton()
	{
        SoundManager.Play(SoundID.SE_0002, false, 2);
        SceneManager.ChangeScene<DataTransferHelpSceneContext>("DataTransferHelpScene", new DataTransferHelpSceneContext());
	}

	void OnTapDataTransferButton()
	{
        SoundManager.Play(SoundID.SE_0002, false, 2);
        SceneManager.ChangeScene<DataTransferCodeCreateSceneContext>("DataTransferCodeCreateScene", new DataTransferCodeCreateSceneContext());
	}

	void OnTapBackButton()
	{
        SoundManager.Play(SoundID.SE_0003, false, 2);
        SceneManager.ChangeScene("OptionMenuScene");
	}
}
