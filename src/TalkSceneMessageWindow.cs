/*
 * Message window holding labels and optional side, voice and next-message decorations. It
 * remembers the clip passed to SetVoiceClip so ReplayVoice can play it again and pass the new
 * sound handle to onPlayVoice.
 */
using System;
using UnityEngine;

public class TalkSceneMessageWindow : MonoBehaviour
{
	#region SerializeField
	public UILabel NameLabel;
	public UILabel MessageLabel;
	public GameObject SideLeft;
	public GameObject SideRight;
	public GameObject VoiceReplayButton;
	public GameObject NextMessageMark;
	#endregion

	AudioClip voiceClip;
	UIWidget mWidget;

	/// <summary>
	/// ボイス再生コールバック.
	/// </summary>
	public Action<SoundManager.SoundHandle> onPlayVoice;

	public UIWidget Widget {
		// Looked up on first access and cached after that.
		get { return this.mWidget ?? (this.mWidget = GetComponent<UIWidget>()); }
	}

	public void SetVoiceClip(AudioClip clip, bool showIcon)
	{
		voiceClip = clip;
		// The replay button is shown only for icon voices. The clip is stored either way.
		if (showIcon && VoiceReplayButton != null) {
			VoiceReplayButton.SetActive(true);
		}
	}

	public void ReplayVoice()
	{
		var handle = SoundManager.Play(voiceClip, false, 2);
		if (onPlayVoice != null) {
			onPlayVoice(handle);
		}
	}
}
