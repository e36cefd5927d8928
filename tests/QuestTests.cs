using System;
using System.IO;
using System.Linq;
using Xunit;

public class QuestTests
{
	// The quest screen from the footer with the first area cleared: the story wheel starts on the
	// last open area and scrolls back to the first, the event tab shows the event area, the locked
	// second-world tab gets its dialog; the selection comes back after a restart, and after a quit
	// on the quest screen.
	[Fact]
	public void TheQuestScreenShowsTheWheelsAndTabsAndKeepsTheSelectionAcrossARestart()
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			using (var game = Start(data, (server, id) => server.ClearQuests(id, 1010101, 1010102, 1010103)))
			{
				var shown = OpenQuest(game, "label Title: 第2章　原宿\n");
				Assert.Contains("label Area: 東京都\n", shown);
				game.Do("tap AreaSelectionStory.SetTarget 0");
				game.WaitFor("label Title: 第1章　渋谷\n");

				game.Do("tap EventButton");
				shown = game.WaitFor("label Title: 吸血鬼討伐\n");
				Assert.DoesNotContain("第1章", shown);
				game.Do("tap NagoyaButton");
				shown = game.WaitFor("label CaptionLabel: シナリオロック中\n");
				Assert.Contains("dialog MessageDialogPrefab\n", game.Do("scenes"));
				game.Do("tap Button01");
				game.Do("back");
				game.WaitForScene("MypageScene");
				Assert.DoesNotContain("error ", game.Do("show"));
			}
			using (var game = Start(data, null))
			{
				OpenQuest(game, "label Title: 吸血鬼討伐\n");
				game.Do("tap StoryButton");
				Assert.Contains("button InitActiveBanner\nlabel Title: 第1章　渋谷\n", game.WaitFor("label Title: 第1章　渋谷\n"));
				game.Do("quit");
			}
			using (var game = Start(data, null))
			{
				OpenQuest(game, "label Title: 第1章　渋谷\n");
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	// An area's stages from GetUserQuestList: names, AP costs, enemy counts and the cleared share;
	// a stage's field effects in their dialog; back closes the list, back again goes home.
	[Fact]
	public void AnAreaListsItsStagesAndBackClosesTheListThenGoesHome()
	{
		using (var game = Game.AtHome((server, id) => server.ClearQuests(id, 1010101)))
		{
			var shown = OpenStages(game);
			Assert.Contains("label Title: 渋谷 1\nlabel BattleNumber: 1\nlabel ConsumptionStamina: 5\n", shown);
			Assert.Contains("label Title: 渋谷 3\nlabel BattleNumber: 2\nlabel ConsumptionStamina: 6\n", shown);
			Assert.Contains("label UsuallyAchievementRate: 達成率33%\n", shown);

			game.Do("tap FieldEffectButton");
			shown = game.WaitFor("label NameLabel: 攻撃力アップ\n");
			Assert.Contains("label TextLabel: [fa2b30]火属性[-]\n", shown);
			game.Do("tap OKButton");

			game.Do("back");
			game.Session.Run(0.5);
			shown = game.Do("show");
			Assert.DoesNotContain("推奨部隊", shown);
			Assert.Contains("label Title: 第1章　渋谷\n", shown);
			game.Do("back");
			game.WaitForScene("MypageScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The confirm panel with 3 AP for a 5 AP stage: the party and cost shown; the doping item
	// bought for a stone (BuyProduct), then the sortie takes the AP recovery path (ExchangeStone);
	// the next sortie spends 5 of the 23 AP.
	[Fact]
	public void TheConfirmPanelBuysADopingItemAndRecoversApForTheSortie()
	{
		using (var game = Game.AtHome((server, id) => server.SetStonesAndAp(id, 2, 3)))
		{
			var shown = OpenConfirm(game);
			Assert.Contains("label Page: 1/5\nlabel Name: パーティ1\n", shown);
			Assert.Contains("label ConsumptionStaminaNumber: 5\n", shown);
			Assert.Contains("label Doping: 0\n", shown);

			game.Do("tap DopingButton");
			game.WaitFor("label CaptionLabel: 《鬼呪》促進薬購入\n");
			game.Do("tap Button02");
			shown = game.WaitFor("label Doping: 1\n");
			Assert.Contains("label StonesLabel: 1\n", shown);
			Assert.Equal(new[] { 1, 3, 1 }, Summary(game));

			game.Do("tap OnClickSortie");
			game.WaitFor("label CaptionLabel: スタミナ回復\n");
			game.Do("tap Button02");
			game.Session.Run(1);
			Assert.Equal(new[] { 0, 23, 1 }, Summary(game));
			Assert.DoesNotContain("error ", game.Do("show"));

			game.Do("tap OnClickSortie");
			game.WaitForScene("BattleMainScene");
			Assert.Equal(new[] { 0, 18, 1 }, Summary(game));
		}
	}

	// A stage's sortie: GetSupporterList lists the friend and then the other player; the chosen
	// second one's leader skill shows on the confirm panel, whose back reopens the support selection,
	// whose back returns to the stage list, whose back closes it; the battle scene's context starts the battle of that
	// quest with the shown party and the doping item set on it.
	[Fact]
	public void ASortieWithAChosenSupporterStartsTheBattleOfTheQuest()
	{
		using (var game = Game.AtHome((server, id) =>
			{
				server.SetStonesAndAp(id, 5, 20);
				server.Befriend(id, server.AddPlayer("ミカ"), true);
				server.AddPlayer("グレン");
			}))
		{
			OpenStages(game);
			game.Do("tap QuestBanner2");
			game.WaitForScene("SupportSelectionScene");
			var shown = game.WaitFor("label PlayerName: グレン\n");
			Assert.True(shown.IndexOf("label PlayerName: ミカ\n") < shown.IndexOf("label PlayerName: グレン\n"));
			Assert.Contains("label SpecialName: 斬撃\n", shown);
			game.Do("tap BannerPrefab(Clone)#2.OnTap");
			shown = game.WaitFor("label ConsumptionStaminaNumber");
			Assert.Contains("label SupportSkillsName: 斬撃\n", shown);
			game.Do("back");
			shown = game.WaitFor("label PlayerName: グレン\n");
			Assert.DoesNotContain("label ConsumptionStaminaNumber", shown);
			game.Do("back");
			game.Session.Run(0.5);
			shown = game.Do("show");
			Assert.DoesNotContain("label PlayerName: グレン\n", shown);
			Assert.DoesNotContain("label ConsumptionStaminaNumber", shown);
			Assert.Contains("推奨部隊Lv.E", shown);
			game.Do("back");
			game.Session.Run(0.5);
			Assert.DoesNotContain("推奨部隊", game.Do("show"));

			game.Do("tap InitActiveBanner");
			game.WaitFor("推奨部隊Lv.E");
			game.Do("tap QuestBanner2");
			game.WaitFor("label PlayerName: グレン\n");
			game.Do("tap BannerPrefab(Clone)#2.OnTap");
			shown = game.WaitFor("label ConsumptionStaminaNumber");
			Assert.Contains("label SupportSkillsName: 斬撃\n", shown);
			game.Do("tap DopingButton");
			game.WaitFor("label CaptionLabel: 《鬼呪》促進薬購入\n");
			game.Do("tap Button02");
			game.WaitFor("label Doping: 1\n");
			game.Do("tap DopingButton");
			game.WaitFor("label Doping: 0\n");

			game.Do("tap OnClickSortie");
			game.WaitForScene("BattleMainScene");
			var server = game.Session.Server;
			var players = server.PlayerIds().OrderBy(x => int.Parse(x)).ToArray();
			var battle = server.QuestBattleStart(players[0]);
			Assert.Equal(new[] { 1010101, 1, int.Parse(players[2]), 1 }, battle);
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// With the second area cleared and no defense under way, the vampires are called for a stone
	// (ExchangeStone 5): the quest screen comes back with the defense of 原宿 under way, whose
	// banner opens the defense's stages; the call is gray then.
	[Fact]
	public void CallingTheVampiresStartsTheDefenseOfAClearedArea()
	{
		using (var game = Game.AtHome((server, id) => Defender(server, id, null)))
		{
			OpenStory(game, "label Title: 第2章　原宿\n");
			game.Do("tap VampireMakie.OnClick");
			game.WaitFor("label MessageLabel: 3\n");
			game.Do("tap Button02");
			game.WaitFor("label Title: 第2章　原宿防衛\n");
			Assert.Equal(2, game.Session.Server.Player(game.Session.Server.PlayerIds()[0]).Stones);

			game.Do("tap InitActiveBanner");
			var shown = game.WaitFor("label Title: 原宿防衛 1\n");
			Assert.Contains("推奨部隊Lv.D", shown);
			game.Do("back");
			game.Session.Run(0.5);
			game.Do("tap VampireMakie.OnClick");
			game.Session.Run(0.5);
			Assert.DoesNotContain("MessageDialogPrefab", game.Do("scenes"));
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// In the recovery time after the vampires' defense, the area's request button pays the
	// release cost in gold (ExchangeGold): the quest screen comes back with the area recaptured.
	[Fact]
	public void TheRequestButtonPaysGoldToRecaptureTheArea()
	{
		using (var game = Game.AtHome((server, id) => Defender(server, id, TimeSpan.FromMinutes(90))))
		{
			OpenStory(game, "label Title: 第2章　原宿防衛\n");
			game.Do("tap InitActiveBanner");
			game.WaitFor("label Title: 原宿防衛 1\n");
			game.Do("tap RequestButton");
			game.WaitFor("button Button02\n");
			game.Do("tap Button02");
			var shown = game.WaitFor("label Title: 第2章　原宿\n");
			Assert.DoesNotContain("原宿防衛", shown);
			Assert.Equal(7000, game.Session.Server.Player(game.Session.Server.PlayerIds()[0]).Gold);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// A player past the tutorials with the second area cleared (which opens the second world), three
	// stones and the vampires called that long ago (null: not called), without the day's schedule.
	static void Defender(GameServer.Server server, string id, TimeSpan? vampireCall)
	{
		server.FinishTutorial(id, (int)TutorialFlag.SlideshowDefense);
		server.ClearQuests(id, 1010101, 1010102, 1010103, 1020101, 1020102);
		server.SetVampireCall(id, vampireCall);
		server.SetStonesAndAp(id, 3, 20);
	}

	// The quest screen on the story tab (it opens on the newly listed second world), turned to the
	// second area (its wheel starts on the last, 新宿).
	static void OpenStory(Game game, string text)
	{
		OpenQuest(game, "label Title: 第1章　名古屋\n");
		game.Do("tap StoryButton");
		game.Do("tap AreaSelectionStory.SetTarget 1");
		game.WaitFor(text);
	}

	static string OpenQuest(Game game, string text)
	{
		game.Do("tap OnTapQuest");
		game.WaitForScene("QuestScene");
		var shown = game.WaitFor(text);
		// A newly listed area's notice holds the screen for five seconds.
		game.Session.Run(5.5);
		return shown;
	}

	// The first story area's stage list.
	static string OpenStages(Game game)
	{
		OpenQuest(game, "label Title: 第1章　渋谷\n");
		game.Do("tap InitActiveBanner");
		return game.WaitFor("推奨部隊Lv.E");
	}

	// The confirm panel of the stage 渋谷 1 without a supporter.
	static string OpenConfirm(Game game)
	{
		OpenStages(game);
		game.Do("tap QuestBanner2");
		game.WaitForScene("SupportSelectionScene");
		game.Do("tap OnTapSupportUnnecessary");
		return game.WaitFor("label ConsumptionStaminaNumber");
	}

	// The server's stones, AP and doping items.
	static int[] Summary(Game game)
	{
		var server = game.Session.Server;
		var summary = server.ShopSummary(server.PlayerIds()[0], 501001);
		return new[] { summary[0], summary[1], summary[4] };
	}

	// A start on the home screen with the data folder (a new player the first time, prepared as
	// Game.AtHome prepares one).
	static Game Start(string data, Action<GameServer.Server, string> prepare)
	{
		if (prepare != null)
		{
			Game.NewPlayer(data, (int)TutorialFlag.EndComment, prepare);
		}
		var game = new Game(data: data);
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		game.WaitForScene("MypageScene");
		return game;
	}
}
