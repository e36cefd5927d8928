/*
 * Options submenu. Init registers the back handler, which returns to the menu scene. The two
 * buttons open the data transfer scene or the settings scene, each after a button sound.
 */
using System.Collections;
using UnityEngine;

public class OptionMenuScene : MonoBehaviour, IScene
{
	#region IScene
	
	public System.Collections.IEnumerator Init()
	{
		CommonUI.BackButton.AddCallback(OnTapBack);
		
		yield break;
	}
	
	public System.Collections.IEnumerator Unload()
	{
		yield break;
	}
	
	public System.Collections.IEnumerator Dispose()
	{
		yield break;
	}
	
	GameObject IScene.gameObject { get { return gameObject; } }
	
	#endregion

	#region ButtonCallback

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);

		SceneManager.ChangeScene("MenuScene");
	}

	public void OnTapBackup()
	{
		SoundManager.Play(SoundID.SE_0002);

		SceneManager.ChangeScene("DataTransferMenuScene");
	}

	public void OnTapSetting()
	{
		SoundManager.Play(SoundID.SE_0002);

		SceneManager.ChangeScene("SettingScene");
	}

	#endregion
}
