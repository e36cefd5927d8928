using UnityEngine;

/// <summary>
/// 鬼呪石不足ダイアログ
///
/// Offers the stone purchase screen. While that screen is open the shop and the screen that ran
/// short of stones are hidden, and shown again when it closes. Either target may be null, and
/// either may be gone by then, since the screen that opened this dialog may close with it.
/// </summary>
public class CharacterBoxShortageDialog : MonoBehaviour {

    [SerializeField]
    UILabel Text;

    Transform mShopTarget;
    Transform mCharacterBoxTarget;

    public void Init(Transform shopTarget, Transform characterBoxTarget)
    {
        mShopTarget = shopTarget;
        mCharacterBoxTarget = characterBoxTarget;

        Text.text = string.Format("鬼呪石が不足しています。\n購入しますか？\n\n所持鬼呪石　[ff0000]{0}[-]個", PlayerData.Status.Stones);
    }

    // キャンセル.
    public void OnClickCancel()
    {
        SoundManager.Play(SoundID.SE_0003);
        Destroy(gameObject);
    }

    // 鬼呪石購入.
    public void OnClickStonePurchase()
    {
        SoundManager.Play(SoundID.SE_0002);

        // Copied for the callbacks, which run after this dialog is destroyed.
        Transform shopTarget = mShopTarget;
        Transform characterBoxTarget = mCharacterBoxTarget;
        StonePurchaseScene.Open(
            () => {
                SetActiveTargets(shopTarget, characterBoxTarget, false);
            },
            () => {
                SetActiveTargets(shopTarget, characterBoxTarget, true);
            }
        );

        Destroy(gameObject);
    }

    static void SetActiveTargets(Transform shopTarget, Transform characterBoxTarget, bool active)
    {
        if (shopTarget != null)
        {
            shopTarget.root.gameObject.SetActive(active);
        }
        if (characterBoxTarget != null)
        {
            characterBoxTarget.root.gameObject.SetActive(active);
        }
    }
}
