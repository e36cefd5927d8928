/*
 * A single product banner in the stone purchase list. Init fills the labels from a product entry
 * and remembers the owning scene and the minor flag. A tap either asks for confirmation with the
 * projected stone count or, if the product is not buyable, shows a caution dialog. Confirming
 * blocks input, runs the store purchase and then FixTransaction, and restores input when the
 * stream ends. On success it updates the local stone count and reloads the scene's list once the
 * completion dialog closes.
 */
using System;
using System.Linq;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.BuyChargesStone;
using static WebAPI.Gen.GetChargesStoneList;
using UniRx;

public class StonePurchaseBanner : MonoBehaviour {

    [SerializeField]
    GameObject MessageDialogPrefab;

    [SerializeField]
    UILabel Number;

    [SerializeField]
    UILabel Price;

    [SerializeField]
    UILabel Name;

    [SerializeField]
    UILabel Date;

    [SerializeField]
    UILabel Count;

    string CaptionText = "アイテム購入確認";
    string MessageText = "{0}を\n¥{1}で購入します。\n\n購入後の所持鬼呪石\n{2}個　→　[FFF000]{3}[-]個";
    string MessageTextMinor = "{0}を\n¥{1}で購入します。\n\n購入後の所持鬼呪石\n{2}個　→　[FFF000]{3}[-]個\n\n※未成年の方へ\n鬼呪石を購入するときは、必ず保護者に許可をもらうか一緒に購入するようにしてください。";
    string RightButtonName = "購入する";
    string LeftButtonName = "いいえ";
    string mInitNumber = "{0}個";
    string mInitPrice = "¥{0}";

    GetChargesStoneListResponse.DispList mDispList;
    StonePurchaseScene mScene;
    int mMinorFlag;

    private static readonly string CAUTION_CAPTION = "ご注意";
    private static readonly string CAUTION_MESSAGE = "1ヶ月あたりの購入上限額をオーバーしてしまうため購入できません。\n※購入上限額の制限は、毎月1日の朝4時にリセットされます。";

    /// <summary>
    /// A minor_flag of 1 selects the longer confirmation text; any other value uses the standard
    /// text.
    /// </summary>
    public void Init(GetChargesStoneListResponse.DispList dispList, StonePurchaseScene scene, int minor_flag)
    {
        mDispList = dispList;
        mScene = scene;
        mMinorFlag = minor_flag;

        Price.text = string.Format(mInitPrice, dispList.price);
        Number.text = string.Format(mInitNumber, dispList.num);
        Name.text = dispList.name;

        // The end date and remaining count are set only when count is above zero. Otherwise those
        // labels keep their prefab text.
        if (dispList.count > 0)
        {
            Date.text = string.Format(("{0:yyyy/MM/dd HH:mm}まで"), dispList.end_date);
            Count.text = string.Format(("残り{0}回"), dispList.count);
        }
    }

    public void OnTapPurchase()
    {
        SoundManager.Play(SoundID.SE_0002);

        // 購入可能判定.
        if (mDispList.buyable_flag == 0)
        {
            // The confirmation is shown only when buyable_flag is 0; any other value leads to the
            // caution dialog.
            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null).GetComponent<MessageDialog>();

			// The projected count is capped at PLAYER_LIMIT_STONE. For example, 90 stones plus 20
			// with a limit of 100 shows 100. If the setting does not parse, max_num stays 0, so
			// any positive projection is shown as 0.
			string max_stone_holding = MasterData.Get<Data.Gen.MstSettingParams>("PLAYER_LIMIT_STONE").sp_value;
			int next_stone = PlayerData.Status.Stones + mDispList.num;
			int max_num = 0;
			int.TryParse (max_stone_holding, out max_num);
			if (next_stone > max_num) {
				next_stone = max_num;
			}
            if ( mMinorFlag == 1 )
            {
                dialog.SetMessage( CaptionText, string.Format (MessageTextMinor, mDispList.name, mDispList.price, PlayerData.Status.Stones, next_stone));
            }
            else
            {
                dialog.SetMessage( CaptionText, string.Format (MessageText, mDispList.name, mDispList.price, PlayerData.Status.Stones, next_stone));
            }
            dialog.AddButton( LeftButtonName, null, "red");
            // Only the right button starts the purchase; the left button is given no action.
            dialog.AddButton( RightButtonName, OnPurchaseButton, "bule");
        }
        else
        {
            OpenCautionDialog();
        }
    }

	/// <summary>
	///  購入ボタン処理.
	/// </summary>
	void OnPurchaseButton()
    {
        // The token is kept so that Finally can hide the indicator whether the purchase succeeds
        // or fails.
        IDisposable token = CommonUI.ShowLoadingIndicator();

        // Every collider under the root is disabled so nothing else can be tapped during the
        // purchase. Finally re-enables the same array, so colliders added in the meantime are not
        // affected.
        Collider[] colliders = transform.root.gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider collider in colliders)
        {
            collider.enabled = false;
        }

        // SelectMany passes each purchase result into FixTransaction. Finally runs after the
        // stream completes or errors, before OnFinishBuy or OnChargeError receives the outcome.
        IAPManager.Purchase(mDispList.product_id, mDispList.name, mDispList.price)
            .SelectMany(x => IAPManager.FixTransaction(x))
            .Finally(() =>
            {
                token.Dispose();
                foreach (Collider collider in colliders)
                {
                    collider.enabled = true;
                }
            })
            .Subscribe(OnFinishBuy, OnChargeError);
    }

    private void OnFinishBuy(BuyChargesStoneResponse response)
    {
        var prevStone = PlayerData.Status.Stones;
        // The server's total replaces the local count. The old count is kept so the message can
        // show both.
        PlayerData.Status.Stones = response.stones;

        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, () =>
        {
            // The list is reloaded only when this completion dialog closes.
            mScene.Reload();
        }).GetComponent<MessageDialog>();

        dialog.SetMessage("購入完了", string.Format("鬼呪石を購入しました。\n{0}個　→　[FFFF00]{1}[-]個", prevStone, response.stones));
        dialog.AddButton("OK", dialog.Close, "bule");
    }

    private void OnChargeError(System.Exception error)
    {
        Debug.Log("OnChargeError: " + error);
        // An IAPException gets a simple failure dialog; every other error goes to
        // SceneManager.ErrorHandler.
        if (error is IAPException)
        {
            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null).GetComponent<MessageDialog>();
            dialog.SetMessage("エラー", "購入に失敗しました。");
            dialog.AddButton("OK", dialog.Close, "bule");
        }
        else
        {
            SceneManager.ErrorHandler(error);
        }
    }

    void OpenCautionDialog()
    {
        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null).GetComponent<MessageDialog>();
        dialog.SetMessage(CAUTION_CAPTION, CAUTION_MESSAGE);
        dialog.AddButton("OK", null, "bule");
    }
}
