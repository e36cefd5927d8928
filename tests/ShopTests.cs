using System;
using Xunit;

public class ShopTests
{
	// The shop from the footer: the stone purchase entry is there while PAY_BTN is "0", the legal
	// pages open in the web view from the storage server, and back goes home.
	[Fact]
	public void TheShopOpensFromTheFooterShowsTheLegalPagesAndGoesBackHome()
	{
		using (var game = AtHome(50, 20))
		{
			var shown = OpenShop(game);
			Assert.Contains("button stonePurchaseMenu\n", shown);

			game.Do("tap OnTapSpecificCommercialCode");
			shown = game.WaitFor("webview ");
			Assert.Contains("/storage/Help/rules/android/business_deal_android/index.html\n", shown);
			game.Do("tap OnTapClose");
			game.Do("tap OnTapFundSettlementMethod");
			shown = game.WaitFor("webview ");
			Assert.Contains("/storage/Help/rules/android/funds_android/index.html\n", shown);
			game.Do("tap OnTapClose");

			game.Do("tap OnTapBack");
			game.WaitForScene("MypageScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// Stamina recovery with AP below its maximum: one stone adds MaxAP, on the server and in the
	// header; with AP full again the screen opens the "already" dialog and spends nothing.
	[Fact]
	public void StaminaRecoverySpendsAStoneForMaxApAndThenTellsApIsFull()
	{
		using (var game = AtHome(5, 5))
		{
			OpenShop(game);
			game.Do("tap OnTapStaminaRecovery");
			game.WaitFor("所持鬼呪石　5個　→　[FFF000]4[-]個");
			game.Do("tap OnClickExtension");
			var shown = game.WaitFor("label StonesLabel: 4\n");
			Assert.Contains("label APLabel: [fff948]25[-]/20\n", shown);
			Assert.Contains("dialog ExtensionPrefab\n", game.Do("scenes"));
			Assert.Equal(new[] { 4, 25, 100, 20, 0 }, Summary(game));

			game.Do("back");
			game.Session.Run(0.5);
			Assert.DoesNotContain("dialog ExtensionPrefab", game.Do("scenes"));
			game.Do("tap OnTapStaminaRecovery");
			game.WaitForScene("StaminaRecoveryScene");
			game.Session.Run(0.5);
			Assert.Contains("dialog AlreadyPrefab\n", game.Do("scenes"));
			Assert.Equal(new[] { 4, 25, 100, 20, 0 }, Summary(game));
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// Stone purchase: the list waits for the birthday (91701); a wrong date gets the code's
	// dialog, a good one shows the list. The store stand-in leaves a purchase unpaid, which ends
	// in the code's failure and gives nothing; paid by the test, the purchase gives its stones and
	// the one-time product leaves the list, whose second banner then asks for its own product.
	[Fact]
	public void StonesAreGivenOnlyForAPurchaseThatTheStorePaid()
	{
		using (var game = AtHome(50, 20))
		{
			OpenShop(game);
			game.Do("tap stonePurchaseMenu");
			game.WaitFor("input InputField");
			game.Do("type InputField 20251399");
			game.Do("tap OnOk");
			game.Do("tap Button02");
			game.WaitFor("label MessageLabel: 正しい生年月日を入力してください。");
			game.Do("tap Button01");
			game.Do("type InputField 20001010");
			game.Do("tap OnOk");
			game.Do("tap Button02");
			var shown = game.WaitFor("label Name: 初回限定 鬼呪石10個\n");
			Assert.Contains("label Count: 残り1回\n", shown);
			Assert.Contains("label Name: 鬼呪石50個\n", shown);
			Assert.DoesNotContain("input InputField", game.Do("show"));

			game.Do("tap StonePurchaseBanner.OnTapPurchase");
			game.WaitFor("購入後の所持鬼呪石\\n50個　→　[FFF000]60[-]個");
			game.Do("tap Button02");
			game.WaitFor("label MessageLabel: 購入に失敗しました。");
			Assert.Equal(50, Summary(game)[0]);
			game.Do("tap Button01");

			game.InGame(PayTheOneTimeStones);
			game.Do("tap StonePurchaseBanner.OnTapPurchase");
			game.Do("tap Button02");
			game.WaitFor("鬼呪石を購入しました。\\n50個　→　[FFFF00]60[-]個");
			Assert.Equal(60, Summary(game)[0]);
			game.Do("tap Button01");
			shown = game.WaitFor("label Name: 鬼呪石1個\n");
			Assert.DoesNotContain("初回限定", shown);
			game.Do("tap StonePurchaseBanner#2.OnTapPurchase");
			shown = game.WaitFor("鬼呪石6個を\\n¥600で購入します。");
			Assert.DoesNotContain("error ", shown);
		}
	}

	static void PayTheOneTimeStones()
	{
		Store.Billing.SetPaid("standin.stone.first");
	}

	// The card box and the friend limit take one stone each for the server's step of capacity,
	// and each item of the shop (the first, then the second banner) its price in stones.
	[Fact]
	public void ExpansionsAndItemsAreBoughtWithStones()
	{
		using (var game = AtHome(10, 20))
		{
			OpenShop(game);
			game.Do("tap OnTapCharacterBoxExpansion");
			game.WaitFor("所持鬼呪石　10個　→　[FFF000]9[-]個");
			game.Do("tap Button02");
			game.WaitFor("所持上限　100体　→　[FFF000]105[-]体");
			game.Do("tap Button01");
			game.Do("tap OnTapFriendMaximumExpansion");
			game.WaitFor("友達の上限を拡張しますか？");
			game.Do("tap Button02");
			game.WaitFor("上限　20人　→　[FFF000]25[-]人");
			game.Do("tap Button01");
			Assert.Equal(new[] { 8, 20, 105, 25, 0 }, Summary(game));

			game.Do("tap OnTapItemPurchase");
			game.WaitFor("label Name: 《鬼呪》促進薬\n");
			game.Do("tap ItemPurchaseBanner.OnTapPurchase");
			game.Do("tap Button02");
			var shown = game.WaitFor("label MessageLabel: 《鬼呪》促進薬を購入しました。");
			Assert.Contains("label StonesLabel: 7\n", shown);
			Assert.Equal(new[] { 7, 20, 105, 25, 1 }, Summary(game));
			game.Do("tap Button01");
			game.Do("tap BannerPrefab(Clone)#2.OnTapPurchase");
			game.Do("tap Button02");
			shown = game.WaitFor("label MessageLabel: 鬼の加護を購入しました。");
			Assert.Equal(1, game.Session.Server.ShopSummary(game.Session.Server.PlayerIds()[0], 501002)[4]);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// Without stones: stamina recovery, the box expansion and an item purchase each open the
	// shortage dialog, spend nothing, and the dialog leads to the stone purchase.
	[Fact]
	public void WithoutStonesTheShortageDialogLeadsToTheStonePurchase()
	{
		using (var game = AtHome(0, 5))
		{
			OpenShop(game);
			game.Do("tap OnTapStaminaRecovery");
			game.WaitFor("鬼呪石が不足しています。");
			game.Do("tap OnClickCancel");
			game.Session.Run(0.5);
			game.Do("tap OnTapCharacterBoxExpansion");
			game.WaitFor("鬼呪石が不足しています。");
			game.Do("tap OnClickCancel");
			game.Session.Run(0.5);
			game.Do("tap OnTapItemPurchase");
			game.WaitFor("label Name: 鬼の加護\n");
			game.Do("tap ItemPurchaseBanner.OnTapPurchase");
			game.WaitFor("鬼呪石が不足しています。");
			Assert.Equal(new[] { 0, 5, 100, 20, 0 }, Summary(game));

			game.Do("tap OnClickStonePurchase");
			game.WaitForScene("AgeConfirmationScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The shop from the footer, once the login bonus dialog is closed.
	static string OpenShop(Game game)
	{
		game.WaitFor("label DayLabel");
		game.Do("tap OnTapCloseButton");
		game.Session.Run(0.5);
		game.Do("tap OnTapShop");
		game.WaitForScene("ShopScene");
		return game.WaitFor("button stonePurchaseMenu");
	}

	// The server's stones, AP, card box and friend capacity and count of item 501001.
	static int[] Summary(Game game)
	{
		var server = game.Session.Server;
		return server.ShopSummary(server.PlayerIds()[0], 501001);
	}

	// A player on the home screen (Game.AtHome) with these stones and AP.
	static Game AtHome(int stones, int ap)
	{
		return Game.AtHome((server, playerId) => server.SetStonesAndAp(playerId, stones, ap));
	}
}
