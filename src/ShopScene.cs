/*
 * Drives the shop screen. ShopSceneContext.PreLoad fetches the shop list from the server and loads
 * one banner image for each listed product before the scene is shown. ShopScene then receives that
 * context through SetContext. Init registers the back button and shows or hides the stone purchase
 * menu based on a master setting. Each tap handler plays a sound effect and opens a sub-menu; some
 * hide the whole root while the sub-menu is open, and two open a web view. Dispose releases the
 * assets that the context loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static WebAPI.Gen.GetShopList;

/** Scene管理クラス */
public class ShopScene : MonoBehaviour, IScene, IScene<ShopSceneContext>
{
#region SerializeField

    /// <summary>
    /// 鬼呪石購入メニュー
    /// </summary>
    [SerializeField]
    GameObject stonePurchaseMenu;

    /// <summary>
    /// UIGrid
    /// </summary>
    [SerializeField]
    UIGrid grid;

#endregion

    /// <summary> ParentクラスのContext </summary>
    ShopSceneContext mContext;

    /// <summary> シーンロードフラグ </summary>
    bool mIsLoad;

#region プロパティ

    /// <summary> ParentクラスのContext </summary>
    public ShopSceneContext context { get { return mContext; } }

    /// <summary> シーンロードフラグ </summary>
    public bool isLoad { get { return mIsLoad; } }

#endregion

    /// <summary>
    ///  Context設定処理.
    /// </summary>
    /// <param name="context">Context.</param>
    public void SetContext(ShopSceneContext context)
    {
        // Dispose depends on this reference to release assets, so if SetContext is never called,
        // no assets are released.
        mContext = context;
    }

    /// <summary>
    ///  初期化処理.
    /// </summary>
    public IEnumerator Init()
    {
        SoundManager.Play(SystemVoiceID.v_005_009_001, true);

        // isLoad becomes true here and nothing in this class sets it back to false.
        mIsLoad = true;

        // The platform back button then runs the same path as the on-screen back button: it
        // returns to the my page scene.
        CommonUI.BackButton.AddCallback(OnTapBack);

        SetApplyingMode();

        yield break;
    }

    /// <summary>
    /// The stone purchase menu is visible only when the "PAY_BTN" setting is exactly "0"; any other
    /// value hides it. Reposition makes the grid lay out its remaining children again so the hidden
    /// menu leaves no gap.
    /// </summary>
    void SetApplyingMode()
    {
        var payButton = MasterData.Get<Data.Gen.MstSettingParams>("PAY_BTN");
        bool isPayEnabled = payButton.sp_value == "0";
        stonePurchaseMenu.SetActive(isPayEnabled);
        grid.Reposition();
    }

    /// <summary>
    ///  後処理.
    /// </summary>
    public IEnumerator Unload()
    {
        yield break;
    }

    /// <summary>
    ///  アプリ破棄時処理
    /// </summary>
    public IEnumerator Dispose()
    {
        // Dispose can run even though SetContext was never called, so the context is checked
        // first.
        if (mContext != null)
        {
            mContext.assets.Dispose();
        }

        yield break;
    }

#region ボタン処理

    // 購入フィールドをタップ.
    public void OnTapStonePurchase()
    {
        SoundManager.Play(SoundID.SE_0002);

        StonePurchaseScene.Open(
            onOpen: () => {
                // The whole scene root is hidden while the sub-menu is open, and onClose shows it
                // again. The stamina and expansion menus pass empty callbacks, so the shop stays
                // visible behind them.
                transform.root.gameObject.SetActive(false);
            },
            onClose: () => {
                transform.root.gameObject.SetActive(true);
            }
        );
    }

    // スタミナ回復をタップ.
    public void OnTapStaminaRecovery()
    {
        SoundManager.Play(SoundID.SE_0002);

        StaminaRecoveryScene.Open(
            onOpen: () => {
            },
            onClose: () => {
            }
        );
    }

    // 鬼人ボックス拡張をタップ.
    public void OnTapCharacterBoxExpansion()
    {
        SoundManager.Play(SoundID.SE_0002);

        CharacterBoxExpansionScene.Open(
            onExpand: () => {
            },
            onClose: () => {
            }
        );
    }

    // 友達上限拡張をタップ.
    public void OnTapFriendMaximumExpansion()
    {
        SoundManager.Play(SoundID.SE_0002);

        FriendMaximumExpansionScene.Open(
            onOpen: () => {
            },
            onClose: () => {
            }
        );
    }

    // アイテム購入をタップ.
    public void OnTapItemPurchase()
    {
        SoundManager.Play(SoundID.SE_0002);

        ItemPurchaseScene.Open(
            onOpen: () => {
                transform.root.gameObject.SetActive(false);
            },
            onClose: () => {
                transform.root.gameObject.SetActive(true);
            }
        );
    }

    // 特定商取引表示.
    public void OnTapSpecificCommercialCode()
    {
        SoundManager.Play(SoundID.SE_0002);

        var url = WebAPI.WebAPIConf.StorageServerPath;
        // The setting value is appended directly to the storage path with no separator. Any slash
        // between them must already be part of one of the two strings.
        url += MasterData.Get<Data.Gen.MstSettingParams>("BUSINESS_DEAL_ANDROID").sp_value;

        WebViewScene.Open(url, null, null, null);
    }

    // 資金決済方法.
    public void OnTapFundSettlementMethod()
    {
        SoundManager.Play(SoundID.SE_0002);

        var url = WebAPI.WebAPIConf.StorageServerPath;
        url += MasterData.Get<Data.Gen.MstSettingParams>("FUNDS_ANDROID").sp_value;

        WebViewScene.Open(url, null, null, null);
    }

    /// <summary> 戻るボタン処理 </summary>
    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);
        // A new, empty MypageSceneContext is passed in; nothing from the shop carries over.
        SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext());
    }
#endregion

    // GameObjectを取得
    GameObject IScene.gameObject { get { return gameObject; } }
}

/** Scene間情報格納クラス */
public class ShopSceneContext : ISceneContext
{
    // バナー画像読み込みパス定数.
    public const string PATH_BACKGROUND = "Item/";

    /** AssetBundle管理 */
    AssetLoader mAssets;

    /// <summary>
    /// Holds the response from PreLoad. It stays null until PreLoad has received the result.
    /// </summary>
    GetShopListResponse mShopList;

    #region 取得メソッド
    public AssetLoader assets { get { return mAssets; } }
    #endregion
    #region プロパティ
    public GetShopListResponse shopList { get { return mShopList; } }
    #endregion

    // Sceneロード前通信処理.
    public IEnumerator PreLoad()
    {
        {
            // ショップ情報取得API
            var api = new WebAPI.Gen.GetShopList();
            api.Call();

            // Polls once per frame until the request finishes. The result is read only after that.
            while (!api.isDone)
            {
                yield return null;
            }

            mShopList = api.result;

            List<string> images = new List<string>();
            // One asset path is built for each displayed product. For example, a product_image of
            // "x" becomes "Item/x".
            foreach (var id in mShopList.disp_list.Keys)
            {
                images.Add(PATH_BACKGROUND + mShopList.disp_list[id].product_image);
            }

            // アセット読み込み
            mAssets = new AssetLoader();
            mAssets.Add(images.ToArray());
            mAssets.Load();

            // PreLoad finishes only after the loader reports that every listed image is done.
            while (!mAssets.isDone)
            {
                yield return null;
            }
        }

        yield break;
    }
}
