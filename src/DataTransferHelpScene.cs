/*
 * Help screen whose only action is returning to the data transfer menu, through either the
 * on-screen back button or the CommonUI back button.
 */
using UnityEngine;
using System.Collections;

public class DataTransferHelpScene : MonoBehaviour, IScene, IScene<DataTransferHelpSceneContext>
{
	public UIButton BackButton;

	/// <summary>
	/// The on-screen back button is wired here rather than in Init, so it works only if SetContext
	/// is called.
	/// </summary>
	public void SetContext(DataTransferHelpSceneContext context) 
	{
		EventDelegate.Set(BackButton.onClick, OnTapBackButton);
	}

	public IEnumerator Init()
	{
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
}
