/*
 * Stamina recovery sub-menu. Each time it is enabled, it checks the player's status and opens
 * exactly one dialog: a stamina-full notice, a stone shortage notice, or the consumption dialog.
 * Open stores the callbacks statically for Awake, and OnClose is passed to each dialog as its
 * close callback.
 */
using System;
using UnityEngine;
using WebAPI;

public class StaminaRecoveryScene : MonoBehaviour {

    [SerializeField]
    CharacterBoxShortageDialog ShortagePrefab;

    [SerializeField]
    StaminaRecoveryConsumptionDialog ConsumptionPrefab;

    [SerializeField]
    CharacterBoxAlreadyDialog AlreadyPrefab;

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static StaminaRecoveryScene mScene;

    ShopScene mShopScene;

    /// <summary>
    /// 開こうとする
    /// </summary>
    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        ShopMenuBase.Init<StaminaRecoveryScene>(mOnOpen, mScene, "StaminaRecoveryScene");
    }

    public void OnClose()
    {
        // The menu closes only when the overlay holds at most one UIPanel among its children;
        // otherwise the call does nothing.
        if (CommonUI.Instance.Overlay.gameObject.GetComponentsInChildren<UIPanel>() .Length <= 1)
        {
            ShopMenuBase.Close<StaminaRecoveryScene>(ref mScene, gameObject, mOnClose);
        }
    }

    // Use this for initialization
    void Awake()
    {
        // The shop is found by the object name "ShopScene". Its transform is later passed to the
        // shortage and consumption dialogs.
        mShopScene = GameObject.Find("ShopScene").GetComponent<ShopScene>();

        ShopMenuBase.Open(mOnOpen);
    }

    // 有効化時に自動で呼ばれる。
    void OnEnable ()
    {
        Init();
    }

    void Init()
    {
        // Computed AP equal to or above MaxAP counts as full.
        if (PlayerStatusExtension.MathAP(PlayerData.Status ) >= PlayerData.Status.MaxAP )
        {
                var dialog = CommonUI.OpenDialog(AlreadyPrefab.gameObject, OnClose).GetComponent<CharacterBoxAlreadyDialog>();
        }
        else
        {
            // A stone count of zero or below leads to the shortage dialog.
            if (PlayerData.Status.Stones <= 0)
            {
                // 鬼呪石不足.
                {
                    var dialog = CommonUI.OpenDialog(ShortagePrefab.gameObject, OnClose).GetComponent<CharacterBoxShortageDialog>();
                    dialog.Init(mShopScene.transform, transform);
                }

            }
            else
            {
                {
                    var dialog= CommonUI.OpenDialog(ConsumptionPrefab.gameObject, OnClose).GetComponent<StaminaRecoveryConsumptionDialog>();
                    dialog.Init(OnClose, transform, mShopScene.transform);
                }
            }
        }
    }
}
