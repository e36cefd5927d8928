using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class HelpContactScene : MonoBehaviour
{
    public UILabel idLabel;
    public MessageDialog MessageDialogPrefab = null; 

    private static HelpContactScene prefab;

    public static void Open(Action onOpen = null, Action onClose = null)
    {
        Debug.Log("HelpContactScene.Open");

        Observable.FromCoroutine(() =>
                                 OpenRoutine(onOpen, onClose))
            .Subscribe(_ =>
                       {
                       }, ex =>
                          {
                              SceneManager.ErrorHandler(ex);
                          });
    }

    private static IEnumerator OpenRoutine(Action onOpen, Action onClose)
    {
        if (prefab == null)
        {
            yield return Application.LoadLevelAdditiveAsync("HelpContactScene");
            while (prefab == null)
            {
                yield return null;
            }
            yield return AtlasController.SetupAtlases(prefab.gameObject.transform).StartAsCoroutine();
        }

        prefab.gameObject.SetActive(true);

        var backToken = CommonUI.BackButton.AddCallback(prefab.OnTapBack);

        if (onOpen != null)
        {
            onOpen();
        }

        while (prefab != null && prefab.gameObject.activeSelf)
        {
            yield return null;
        }

        backToken.Dispose();

        if (prefab != null && onClose != null)
        {
            onClose();
        }
    }

    void Awake()
    {
        if (prefab == null)
        {
            prefab = this;
        }

        idLabel.text = PlayerData.PlayerId;
    }

    void OnDestroy()
    {
        if (prefab == this)
        {
            prefab = null;
        }
    }

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);

        prefab.gameObject.SetActive(false);
    }

    public void OnContact()
    {
        SoundManager.Play(SoundID.SE_0006);

        #if UNITY_IOS
        Application.OpenURL(MasterData.Get<Data.Gen.MstSettingParams>("INFORMATION_IOS").sp_value);
        #elif UNITY_ANDROID
        Application.OpenURL(MasterData.Get<Data.Gen.MstSettingParams>("INFORMATION_ANDROID").sp_value);
        #endif
    }

    public void OnCopy()
    {
        SoundManager.Play(SoundID.SE_0002);

        ClipboardPlugin.Copy(PlayerData.PlayerId);

        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        dialog.SetMessage(string.Empty, "コピーしました。");
        dialog.AddButton("OK", () =>
        {
            dialog.Close();
        }, "bule");
    }
}
