/*
 * Stone purchase sub-menu. Open stores the callbacks, registers a back-button callback whose
 * disposal is chained into the close callback, and asks ShopMenuBase to show the scene. On enable,
 * if payments are switched off it only shows a closing message. Otherwise, on first enable a
 * coroutine fetches the product list, requests store data for those product IDs, and builds one
 * banner for each product. mIsOpen blocks OnClose until content is shown. Reload clears the
 * banners and runs the same coroutine again.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.GetChargesStoneList;
using UniRx;

public class StonePurchaseScene : MonoBehaviour {

    [SerializeField]
    int ScrollNumber = 7;

    [SerializeField]
    QuestScrollView ScrollView;

    [SerializeField]
    GameObject BannerPrefab;

    [SerializeField]
    GameObject BannerLimitedPrefab;

    [SerializeField]
    UILabel messageLabel;

    static System.Action mOnOpen;
    static System.Action mOnClose;
    static StonePurchaseScene mScene;
    bool mIsInit;
    bool mIsOpen;

    /// <summary>
    /// 開こうとする
    /// </summary>
    public static void Open(System.Action onOpen, System.Action onClose)
    {
        mOnOpen = onOpen;
        mOnClose = onClose;

        // Android戻るボタン設定。アプリ内設定1.
        IDisposable token = CommonUI.BackButton.AddCallback(() =>
        {
            // The back button closes whichever StonePurchaseScene instance is found in the scene
            // at that moment.
            UnityEngine.Object.FindObjectOfType<StonePurchaseScene>().OnClose();
        });
        // アプリ内設定2.
        mOnClose += token.Dispose;

        ShopMenuBase.Init<StonePurchaseScene>(mOnOpen, mScene, "StonePurchaseScene");
    }

    public void OnClose()
    {
        // Close requests are ignored until the message or the banner list has been shown.
        if (mIsOpen == false)
        {
            return;
        }

        SoundManager.Play(SoundID.SE_0003);
        ShopMenuBase.Close<StonePurchaseScene>(ref mScene, gameObject, mOnClose);
    }

    void Awake()
    {
        mIsOpen = false;

        ShopMenuBase.Open(mOnOpen);
    }

    void OnEnable()
    {
        var payButton = MasterData.Get<Data.Gen.MstSettingParams>("PAY_BTN");
        bool isPayEnabled = payButton.sp_value == "0";
        this.messageLabel.gameObject.SetActive(isPayEnabled == false);
        if (isPayEnabled == false)
        {
            var closeMessage = MasterData.Get<Data.Gen.MstSettingParams>("PAY_CLOSE_MSG");
            // Every "[[N]]" marker in the setting text becomes a line break.
            string message = closeMessage.sp_value.Replace("[[N]]", "\n");
            this.messageLabel.text = message;
            mIsOpen = true;
            return;
        }

        // The list is built once per instance, and later enables reuse it. Reload calls the
        // coroutine directly and so bypasses this check.
        if (mIsInit) { return; }
        StartCoroutine(GetProductsAndBuildBanners());
    }

    IEnumerator GetProductsAndBuildBanners()
    {
        using (CommonUI.ShowLoadingIndicator())
        {
            var api = new WebAPI.Gen.GetChargesStoneList();
            api.Call();

            while (!api.isDone) 
					{ yield return null; }

            if (api.error != null)
            {
                var apiError = api.error as WebAPIException;
                // On this code the age confirmation replaces the list. If it returns, the purchase
                // menu closes; otherwise the root is shown again. In that case mIsInit is still
                // false, so if this object is active under the root, OnEnable fetches again.
                if (apiError != null && apiError.ErrorCode == 91701)
                {
                    // 年齢確認.
                    AgeConfirmationScene.Open(
                        () => {
                            transform.root.gameObject.SetActive(false);
                        },
                        () => {
                            if (AgeConfirmationScene.GetIsReturn())
                            {
                                ShopMenuBase.Close<StonePurchaseScene>(ref mScene, gameObject, mOnClose);
                            }
                            else
                            {
                                transform.root.gameObject.SetActive(true);
                            }
                        }
                    );
                    yield break;
                }
                SceneManager.ErrorHandler(api.error);
                yield break;
            }

            // IAP商品リストを取得
            var productIDs = api.result.disp_list.Select(x => x.Value.product_id).ToArray();
            // The observable is wrapped as a lazy task and awaited. Any exception stops the build
            // and goes to the error handler.
            var IAPProductsInit = IAPManager.RequestProductData(productIDs).ToLazyTask();
            yield return IAPProductsInit.Start();
            if (IAPProductsInit.Exception != null)
            {
                SceneManager.ErrorHandler(IAPProductsInit.Exception);
                yield break;
            }

			// Keys are ordered as integers, so "10" comes after "9" rather than after "1". A key
			// that is not numeric makes int.Parse throw.
			var childs =  api.result.disp_list.OrderBy (x => int.Parse (x.Key)).Select(node => {
                
                // 期限付きか.
                bool is_limit_over = node.Value.count > 0;

                // Entries with a count above zero use the limited prefab, which has the date and
                // count labels.
                GameObject child =  NGUITools.AddChild(ScrollView.gameObject, is_limit_over ? BannerLimitedPrefab : BannerPrefab);
                var banner = child.GetComponent<StonePurchaseBanner>();
                banner.Init(node.Value, this, api.result.minor_flag);
                return child;
            }).ToArray();

            ScrollView.Init(childs);

            var scrollView = ScrollView.GetComponent<UIScrollView>();
            // Scrolling is enabled only when there are more banners than ScrollNumber. With the
            // default of 7, seven banners stay fixed and eight scroll.
            scrollView.enabled = childs.Length > ScrollNumber;

            // スクロールビューの更新を処理させるために、ここでNullを1フレーム挟む .
            yield return null;

            // Both flags are set only on this success path. After an error they stay as they were.
            mIsInit = true;
            mIsOpen = true;
        }
    }

    /// <summary>
    /// 再読み込み
    /// </summary>
    public void Reload()
    {
        Debug.Log ("Reload()");
        // The existing banners are removed before the coroutine adds new ones, so the list is not
        // duplicated.
        ScrollView.Delete ();
        StartCoroutine(GetProductsAndBuildBanners());
    }
}
