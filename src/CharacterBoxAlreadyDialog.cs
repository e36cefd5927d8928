using UnityEngine;

/// <summary>
/// Dialog with a message from its prefab and one button that closes it. The stamina recovery
/// screen uses it both for "already full" and, as its ExtensionPrefab, for "recovered".
/// </summary>
public class CharacterBoxAlreadyDialog : MonoBehaviour {

    // 閉じる.
    public void OnClickClose()
    {
        SoundManager.Play(SoundID.SE_0002);
        Destroy(gameObject);
    }
}
