using System.Collections;
using UnityEngine;

public class HelpMenuScene : MonoBehaviour, IScene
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

    public void OnTapHowToPlay()
    {
        SoundManager.Play(SoundID.SE_0002);

        string url = WebAPI.WebAPIConf.StorageServerPath + MasterData.Get<Data.Gen.MstSettingParams>("HELP_GAMEGUIDE").sp_value;
        
        WebViewScene.Open(url);
    }

    public void OnTapContact()
    {
        SoundManager.Play(SoundID.SE_0002);

        HelpContactScene.Open(
            onOpen: () => transform.root.gameObject.SetActive(false), 
            onClose: () => transform.root.gameObject.SetActive(true));
    }

    public void OnTapSite()
	{
		SoundManager.Play(SoundID.SE_0002);

		#if UNITY_IOS
        Application.OpenURL(MasterData.Get<Data.Gen.MstSettingParams>("OFFICIAL_WEBSITE").sp_value);
		#elif UNITY_ANDROID
        Application.OpenURL(MasterData.Get<Data.Gen.MstSettingParams>("OFFICIAL_WEBSITE").sp_value);
		#endif
    }

    public void OnTapAgreement()
    {
        SoundManager.Play(SoundID.SE_0002);

        string url = WebAPI.WebAPIConf.StorageServerPath;
        
        #if UNITY_IOS
            url += MasterData.Get<Data.Gen.MstSettingParams>("AGREEMENT_IOS").sp_value;
        #elif UNITY_ANDROID
            url += MasterData.Get<Data.Gen.MstSettingParams>("AGREEMENT_ANDROID").sp_value;
        #endif

        WebViewScene.Open(url);
    }

    public void OnTapCopyright()
    {
        SoundManager.Play(SoundID.SE_0002);

        string url = WebAPI.WebAPIConf.StorageServerPath + MasterData.Get<Data.Gen.MstSettingParams>("HELP_COPYRIGHT").sp_value;
        
        WebViewScene.Open(url);
    }
    #endregion
}
