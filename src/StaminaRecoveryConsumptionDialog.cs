/*
 * Confirmation dialog for spending stones to refill stamina. Awake keeps the label's original text
 * as a format template, and Init fills it in and shows the window. Confirming calls the
 * ExchangeStone server API behind a loading indicator. The outcome opens one of three dialogs:
 * already full, stone shortage, or success. Each dialog is given the close callback, and this
 * dialog then destroys itself.
 */
using System.Collections;
using UnityEngine;
using WebAPI;

public class StaminaRecoveryConsumptionDialog : MonoBehaviour {

    [SerializeField]
    UILabel Text;

    [SerializeField]
    CharacterBoxShortageDialog ShortagePrefab;

    [SerializeField]
    CharacterBoxAlreadyDialog AlreadyPrefab;

    [SerializeField]
    CharacterBoxAlreadyDialog ExtensionPrefab;

    [SerializeField]
    GameObject Window;

    string mInitText;
    System.Action mOnClose;
    Transform mCharacterBoxTarget;
    Transform mShopTarget;

    public void Init(System.Action onClose, Transform characterBoxTarget, Transform shopTarget)
    {
        mOnClose = onClose;
        mCharacterBoxTarget = characterBoxTarget;
        mShopTarget = shopTarget;

        // The template's {0} receives the current stone count and {1} that count minus one. For
        // example, 5 stones shows 5 and 4. The template comes from Awake, which runs when the
        // object is instantiated, before Init.
        Text.text = string.Format(mInitText, PlayerData.Status.Stones, PlayerData.Status.Stones - 1);

        Window.SetActive(true);
    }

    // キャンセル.
    public void OnClickCancel()
    {
        SoundManager.Play(SoundID.SE_0003);
        Destroy(gameObject);
    }

    // 拡張実行.
    public void OnClickExtension()
    {
        SoundManager.Play(SoundID.SE_0002);

        StartCoroutine(CallGen());
    }

    private IEnumerator CallGen()
    {
        using (CommonUI.ShowLoadingIndicator())
        {
            // The window is hidden while the request runs so that it cannot be confirmed a second
            // time.
            Window.SetActive(false);

            var gen = new WebAPI.Gen.ExchangeStone(1, 1);
            gen.Call();

            while (!gen.isDone)
            { yield return null; }

            if (gen.error != null)
            {
                var error = gen.error;
                if (error is WebAPIException)
                {
                    // Only the two codes below get their own dialog. Every other code, and any
                    // error that is not a WebAPIException, goes to the generic SceneManager
                    // handler.
                    int errorCode = ((WebAPIException)error).ErrorCode;
                    switch (errorCode)
                    {
                        // 既にスタミナが上限値に達している .
                        case 91006:
                            {
                                var dialog = CommonUI.OpenDialog(AlreadyPrefab.gameObject, mOnClose).GetComponent<CharacterBoxAlreadyDialog>();
                                break;
                            }

                        // 鬼呪石不足.
                        case 90303:
                            {
                                var dialog = CommonUI.OpenDialog(ShortagePrefab.gameObject, mOnClose).GetComponent<CharacterBoxShortageDialog>();
                                // The shortage dialog receives the shop and character box
                                // transforms that were given to Init.
                                dialog.Init(mShopTarget, mCharacterBoxTarget);
                                break;
                            }

                        default:
                            SceneManager.ErrorHandler(gen.error);
                            break;
                    }
                }
                else
                {
                    SceneManager.ErrorHandler(gen.error);
                }
            }
            else
            {
                var result = gen.result;

                // Local status is brought in line with the server. The stone total comes from the
                // response, the recovery time is set to now, and AP is increased by MaxAP. For
                // example, AP 3 with a MaxAP of 50 becomes 53.
                PlayerData.Status.Stones = result.total_stones;
                PlayerData.Status.RecoveryTime = WebAPI.Time.Now;
                PlayerData.Status.AP += PlayerData.Status.MaxAP;

                {
                    var dialog = CommonUI.OpenDialog(ExtensionPrefab.gameObject, mOnClose).GetComponent<CharacterBoxAlreadyDialog>();
                }
            }

            // This runs after every outcome once the request finishes. mOnClose is not called
            // here; it belongs to the result dialog.
            Destroy(gameObject);
        }
    }

    void Awake()
    {
        // The template is read before Init replaces the label text.
        mInitText = Text.text;
    }
}
