/*
 * Opens and closes a shop sub-menu. Open stores the callbacks statically so Awake can run the open
 * callback once the instance exists. OnClose plays a sound and hands mScene by ref to
 * ShopMenuBase.Close.
 */
using UnityEngine;

public class SpecificCommercialCodeScene : MonoBehaviour {

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static SpecificCommercialCodeScene mScene;

    /// <summary>
    /// 開こうとする
    /// </summary>
    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        ShopMenuBase.Init<SpecificCommercialCodeScene>(mOnOpen, mScene, "SpecificCommercialCodeScene");
    }

    public void OnClose()
    {
        SoundManager.Play(SoundID.SE_0003);
        ShopMenuBase.Close<SpecificCommercialCodeScene>(ref mScene, gameObject, mOnClose);
    }

    void Awake()
    {
        ShopMenuBase.Open(mOnOpen);
    }
}
