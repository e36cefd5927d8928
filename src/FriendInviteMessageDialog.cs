/*
 * Message dialog whose text is set through Init; closing it destroys its own GameObject, and
 * OnClose also plays a sound first.
 */
using UnityEngine;

public class FriendInviteMessageDialog : MonoBehaviour {
	[SerializeField] UILabel messageLabel;

	public void Init(string message) {
		messageLabel.text = message;
	}

	public void OnClose() {
		SoundManager.Play(SoundID.SE_0003);
		Close();
	}

	public void Close() {
		Destroy(gameObject);
	}
}
