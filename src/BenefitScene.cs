/*
 * Scene that shows the player's ID, copies it to the clipboard with a confirmation dialog, and
 * opens a registration URL read from master settings. Init hooks the shared back button so that
 * tapping it returns to MenuScene. Unload and Dispose finish at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Data.Gen;
using WebAPI.Gen;

public class BenefitScene : MonoBehaviour, IScene
{
    public UILabel idLabel;
    public MessageDialog MessageDialogPrefab;

    public IEnumerator Init()
    {
        idLabel.text = PlayerData.PlayerId;
        CommonUI.BackButton.AddCallback(OnTapBack);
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

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);
        SceneManager.ChangeScene("MenuScene");
    }

    public void OnCopy()
    {
        SoundManager.Play(SoundID.SE_0002);
        ClipboardPlugin.Copy(PlayerData.PlayerId);

        // CommonUI instantiates the dialog from this scene's prefab, and the dialog's single OK
        // button closes it.
        var dialog = CommonUI.OpenDialog(this.MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        dialog.SetMessage(string.Empty, "コピーしました。");
        dialog.AddButton("OK", dialog.Close, "bule");
    }

    public void OnOk()
    {
        SoundManager.Play(SoundID.SE_0006);
        // The URL is the value of the REG_URL setting row and is handed to the platform's URL
        // opener.
        Application.OpenURL(MasterData.Get<MstSettingParams>("REG_URL").sp_value);
    }

    GameObject IScene.gameObject
    {
        get { return this.gameObject; }
    }
}
