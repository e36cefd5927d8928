/*
 * Settings screen. Awake copies the saved PlayerOption into three push-notification toggle sliders
 * and three volume sliders, then wires up the callbacks. When a drag ends, a push slider saves its
 * on/off state back to PlayerOption. The SE and voice sliders apply the new level to SoundManager
 * and play a sample sound.
 */
using UnityEngine;
using System.Collections;

public class SettingScene : MonoBehaviour
    , IScene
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

    [SerializeField]
    UISlider informationSlider;
    [SerializeField]
    UISlider recoverySlider;
    [SerializeField]
    UISlider pvpRecoverySlider;
    [SerializeField]
    UISlider bgmSlider;
    [SerializeField]
    UISlider seSlider;
    [SerializeField]
    UISlider voiceSlider;

    static readonly string TEST_VOICE_ID = SystemVoiceID.v_001_002_001;

    void Awake()
    {
        SetSliderBackground(informationSlider);
        SetSliderBackground(recoverySlider);
        SetSliderBackground(pvpRecoverySlider);

        // The loaded push flags map to 1 or 0, so these three sliders act as on/off switches.
        var option = PlayerOption.Load();
        informationSlider.value = option.PushInformation ? 1 : 0;
        recoverySlider.value = option.PushRecovery ? 1 : 0;
        pvpRecoverySlider.value = option.PushPvpRecovery ? 1 : 0;

        // Listeners are attached only further down, so setting the values above does not run the
        // OnChange handlers. The backgrounds are therefore refreshed here by hand to match the
        // loaded state.
        SetSliderBackground(informationSlider);
        SetSliderBackground(recoverySlider);
        SetSliderBackground(pvpRecoverySlider);

        bgmSlider.value = option.BgmVolume;
        seSlider.value = option.SeVolume;
        voiceSlider.value = option.VoieVolume;

        EventDelegate.Add(informationSlider.onChange, OnChangeInformation);
        informationSlider.onDragFinished = OnDragFinishedInformation;

        EventDelegate.Add(recoverySlider.onChange, OnChangeRecovery);
        recoverySlider.onDragFinished = OnDragFinishedRecovery;

        EventDelegate.Add(pvpRecoverySlider.onChange, OnChangePvpRecovery);
        pvpRecoverySlider.onDragFinished = OnDragFinishedPvpRecovery;

        // SE and voice volume are applied when a drag ends, not on every change, so the sample
        // sound plays once per adjustment.
        seSlider.onDragFinished = OnChangeSe;

        voiceSlider.onDragFinished = OnChangeVoice;
    }

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);
        
        SceneManager.ChangeScene("OptionMenuScene");
    }

    public void OnChangeInformation()
    {
        SetSliderBackground(informationSlider);
    }

    public void OnDragFinishedInformation()
    {
        Debug.Log("information : "+informationSlider.value);

        SoundManager.Play(SoundID.SE_0002);

        // Options are reloaded before saving, so only this flag changes in the stored options. Any
        // slider value above 0 counts as on.
        var option = PlayerOption.Load();
        option.PushInformation = informationSlider.value > 0f;
        option.Save();
        // Only the information toggle refreshes the push notification tag after saving.
        NotificationManager.SetPushNotificationTag();
    }

    public void OnChangeRecovery()
    {
        SetSliderBackground(recoverySlider);
    }

    public void OnDragFinishedRecovery()
    {
        Debug.Log("recovery : "+recoverySlider.value);

        SoundManager.Play(SoundID.SE_0002);

        var option = PlayerOption.Load();
        option.PushRecovery = recoverySlider.value > 0f;
        option.Save();
    }

    public void OnChangePvpRecovery()
    {
        SetSliderBackground(pvpRecoverySlider);
    }

    public void OnDragFinishedPvpRecovery()
    {
        Debug.Log("pvp recovery : "+pvpRecoverySlider.value);

        SoundManager.Play(SoundID.SE_0002);

        var option = PlayerOption.Load();
        option.PushPvpRecovery = pvpRecoverySlider.value > 0f;
        option.Save();
    }

    public static void SetSliderBackground(UISlider slider)
    {
        // Any value above 0, not just exactly 1, selects the "on" bar sprite.
        var spriteName = slider.value > 0f ? "push_notification_bar_on" : "push_notification_bar";
        slider.backgroundWidget.GetComponent<UISprite>().spriteName = spriteName;
    }
    
    public void OnChangeBgm()
    {
        Debug.Log("bgm : "+bgmSlider.value);

        SoundManager.SetBgmVolume(bgmSlider.value);
    }
    
    public void OnChangeSe()
    {
        Debug.Log("se : "+seSlider.value);

        SoundManager.SetSeVolume(seSlider.value);
        // The sample plays after the volume change, so the player hears the new level.
        SoundManager.Play(SoundID.SE_0002);
    }
    
    public void OnChangeVoice()
    {
        Debug.Log("voice : "+voiceSlider.value);

        SoundManager.SetVoiceVolume(voiceSlider.value);
        // The sample voice is stopped before it is played again, so each adjustment starts it
        // afresh.
        SoundManager.Stop(TEST_VOICE_ID);
        SoundManager.Play(TEST_VOICE_ID);
    }
}
