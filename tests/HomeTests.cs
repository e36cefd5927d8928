using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class HomeTests
{
	// The home screen after the login: the first day's login bonus of the server's sheet, the
	// present badge, the main party's leader (centred first) in the status view, the PvP tile of
	// the server's season; a banner opens the screen it links to.
	[Fact]
	public void TheHomeScreenShowsThePlayersValuesAndABannerOpensItsTarget()
	{
		using (var game = Game.AtHome())
		{
			var shown = game.WaitFor("label DayLabel: 通算[f8f06d]1[-]日目");
			Assert.Contains("[f8f06d]ゴールド[-]を[f8f06d]1000G[-]プレゼントしました。", shown);
			Assert.Contains("label PresentBadgeLabel: 1\n", shown);
			Assert.Contains("label GradeLabel: 二等兵\n", shown);
			Assert.Contains("label Name: Kimizuki\nlabel Level: 1\n", shown);
			// The server's season ends at 22:00 six days after today.
			Assert.Contains("label DateLabel: " + DateTime.Today.AddDays(6).AddHours(22).ToString("MM月dd日HH:mmまで") + "\n", shown);
			Assert.Contains("label BadgeLabel: 5\n", shown);
			Assert.DoesNotContain("error ", shown);

			game.Do("tap OnTapCloseButton");
			game.Session.Run(0.5);
			Assert.DoesNotContain("DayLabel", game.Do("show"));
			game.Do("tap Banner_2");
			game.WaitForScene("QuestScene");
			Assert.Contains("marked QuestButton\n", game.WaitFor("label Title: 第1章　渋谷"));
		}
	}

	// News published after the player last read the list takes the home screen on to the message
	// box once: the list holds the open news by their order, a tap opens the item's page, and back
	// home the news is read.
	[Fact]
	public void NewNewsTakesThePlayerToTheMessageBoxOnce()
	{
		using (var game = Game.AtHome())
		{
			game.WaitFor("label DayLabel: ");
			game.Do("tap OnTapCloseButton");
			game.Session.Run(1);
			Assert.Contains("scene MypageScene\n", game.Do("scenes"));

			game.Session.Server.PublishInformation(4, "/Information/info_2.png", "/Information/2/index.html");
			game.Do("tap OnTapRecordMenu");
			game.WaitForScene("RecordMenuScene");
			game.Do("tap OnTapBack");
			game.WaitForScene("MessageBoxScene");

			game.Do("tap ColumnPrefab0001.OnClick");
			Assert.EndsWith("/storage/Information/1/index.html\n", game.WaitFor("webview "));
			game.Do("tap OnTapClose");
			game.Session.Run(0.5);
			game.Do("tap ColumnPrefab0003.OnClick");
			Assert.EndsWith("/storage/Information/2/index.html\n", game.WaitFor("webview "));
			game.Do("tap OnTapClose");
			game.Session.Run(0.5);
			Assert.Contains("not found", game.Do("tap ColumnPrefab0004.OnClick"));

			game.Do("back");
			game.WaitForScene("MypageScene");
			game.Session.Run(2);
			Assert.Contains("scene MypageScene\n", game.Do("scenes"));
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The login bonus comes with the first visit of a day only: back to the title from the menu and
	// started again, the home screen opens with no bonus dialog and the same present count.
	[Fact]
	public void TheLoginBonusComesOnceADay()
	{
		using (var game = Game.AtHome())
		{
			game.WaitFor("label DayLabel: ");
			game.Do("tap OnTapCloseButton");
			game.Do("tap OnTapOthersMenu");
			game.WaitForScene("MenuScene");
			game.Do("tap OnTapTitle");
			game.WaitFor("button GameStart");
			game.Do("tap GameStart");
			game.WaitForScene("MypageScene");
			var shown = game.WaitFor("label PresentBadgeLabel: 1\n");
			game.Session.Run(1);
			Assert.DoesNotContain("DayLabel", game.Do("show"));
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The header shows the server's AP with the countdown to the next point (the master's
	// interval); the footer's buttons change scenes and mark the current one.
	[Fact]
	public void TheHeaderCountsDownApAndTheFooterMarksTheCurrentScene()
	{
		using (var game = Game.AtHome((server, id) => server.SetStonesAndAp(id, 7, 17)))
		{
			var shown = game.WaitFor("label APLabel: 17/20\n");
			Assert.Contains("label StonesLabel: 7\n", shown);
			Assert.Matches("label RecoverAPLabel: あと04:[0-5][0-9]\n", shown);

			game.Do("tap QuestButton");
			game.WaitForScene("QuestScene");
			shown = game.WaitFor("marked QuestButton\n");
			Assert.DoesNotContain("marked MypageButton", shown);
			game.Do("tap MypageButton");
			game.WaitForScene("MypageScene");
			shown = game.WaitFor("marked MypageButton\n");
			Assert.DoesNotContain("marked QuestButton", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The menu's screens: the user info with the server's stones and a rename (a bad name gets
	// the code's message and leaves the name), the help pages from the storage server and the
	// contact screen, the benefit screen, and back home.
	[Fact]
	public void TheMenuOpensUserInfoHelpAndBenefitAndGoesBackHome()
	{
		using (var game = Game.AtHome((server, id) => server.SetStonesAndAp(id, 30, 20)))
		{
			var id = game.Session.Server.PlayerIds()[0];
			game.WaitFor("label DayLabel: ");
			game.Do("tap OnTapCloseButton");
			game.Do("tap OnTapOthersMenu");
			game.WaitForScene("MenuScene");

			game.Do("tap OnTapUserInfo");
			var shown = game.WaitFor("label UserID: " + id + "\n");
			Assert.Contains("label StoneTotal: 30\nlabel StoneFree: 30\nlabel StoneCharge: 0\n", shown);
			game.Do("type UserNameInput \" Tester \"");
			game.Do("tap OnTapChangeName");
			shown = game.WaitFor("名前を変更しました。");
			Assert.Contains("label NameLabel: Tester\n", shown);
			game.Do("tap Button01");
			game.Do("type UserNameInput a!");
			game.Do("tap OnTapChangeName");
			game.WaitFor("不正な文字が含まれています。");
			game.Do("tap Button01");
			Assert.Equal("Tester", game.Session.Server.PlayerSummary(id)[1]);
			game.Do("tap OnTapBack");
			game.WaitForScene("MenuScene");

			game.Do("tap OnTapHelp");
			game.WaitForScene("HelpMenuScene");
			game.Do("tap OnTapHowToPlay");
			Assert.EndsWith("/storage/Help/gameguide/index.html\n", game.WaitFor("webview "));
			game.Do("back");
			game.Do("tap OnTapCopyright");
			Assert.EndsWith("/storage/Help/copyright/index.html\n", game.WaitFor("webview "));
			game.Do("back");
			game.Do("tap OnTapContact");
			game.WaitFor("label idLabel: " + id + "\n");
			game.Do("back");
			game.Session.Run(0.5);
			game.Do("tap OnTapBack");
			game.WaitForScene("MenuScene");

			game.Do("tap benefitMenu");
			game.WaitFor("label idLabel: " + id + "\n");
			Assert.Contains("scene BenefitScene\n", game.Do("scenes"));
			game.Do("back");
			game.WaitForScene("MenuScene");
			game.Do("back");
			game.WaitForScene("MypageScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The settings' sliders save the volumes and push switches; a later start shows them again.
	[Fact]
	public void SettingsAreKeptAcrossARestart()
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			using (var game = Game.AtHome())
			{
				OpenSettings(game);
				Assert.Contains("slider informationSlider: 1\n", game.WaitFor("slider bgmSlider: 1\n"));
				game.Do("drag informationSlider 0");
				game.Do("drag bgmSlider 0.5");
				game.Do("drag seSlider 0.75");
				game.Do("drag voiceSlider 0.25");
				CopyDirectory(game.DataDirectory, data);
			}
			using (var game = new Game(data: data))
			{
				game.WaitFor("button GameStart");
				game.Do("tap GameStart");
				game.WaitForScene("MypageScene");
				OpenSettings(game);
				var shown = game.WaitFor("slider bgmSlider: 0.5\n");
				Assert.Contains("slider informationSlider: 0\n", shown);
				Assert.Contains("slider recoverySlider: 1\n", shown);
				Assert.Contains("slider seSlider: 0.75\n", shown);
				Assert.Contains("slider voiceSlider: 0.25\n", shown);
				game.Do("back");
				game.WaitForScene("OptionMenuScene");
				Assert.DoesNotContain("error ", game.Do("show"));
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	// Data transfer: the player makes a code on one device; on another device (a new data folder
	// with the same server) a wrong code gets the code's message, the right one moves the player
	// there, downloads and returns to the title, whose start logs in as that player.
	[Fact]
	public void ATransferCodeMovesThePlayerToAnotherDevice()
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			string id, code, oldDevice;
			using (var game = Game.AtHome())
			{
				id = game.Session.Server.PlayerIds()[0];
				oldDevice = game.Session.Server.PlayerSummary(id)[3];
				OpenTransferMenu(game);
				code = CreateCode(game);
				Assert.Contains("label UserIDLabel: " + id + "\n", game.Do("show"));
				Assert.Matches("label CodeTimeLimitLabel: コードの有効期限は\\d{4}/\\d\\d/\\d\\d \\d\\d:\\d\\dです。", game.Do("show"));
				Directory.CreateDirectory(data);
				File.Copy(Path.Combine(game.DataDirectory, "server.dat"), Path.Combine(data, "server.dat"));
			}
			using (var game = new Game(data: data))
			{
				game.WaitFor("一部端末では");
				game.Do("tap Button01");
				game.WaitFor("利用規約");
				game.Do("tap Button02");
				game.WaitFor("button ContinueButton");
				game.Do("tap ContinueButton");
				game.WaitForScene("DataTransferCodeInputScene");

				game.Do("type UserIDField " + id);
				game.Do("type TransferCodeField WRONG123");
				game.Do("tap OKButton");
				game.WaitFor("誤ったプレイヤーＩＤもしくは引き継ぎコードが入力されています。正しく入力してください。");
				game.Do("tap Button01");
				Assert.Equal(oldDevice, game.Session.Server.PlayerSummary(id)[3]);

				game.Do("type TransferCodeField " + code);
				game.Do("tap OKButton");
				game.WaitFor("データが引き継がれました。");
				game.Do("tap Button01");
				game.WaitForScene("InitialDownloadScene");
				TutorialStartTests.RunUntil(game, "button OKButton");
				game.Do("tap OKButton");
				game.WaitFor("プレイヤーID：" + id);
				Assert.NotEqual(oldDevice, game.Session.Server.PlayerSummary(id)[3]);
				Assert.Single(game.Session.Server.PlayerIds());

				game.Do("tap GameStart");
				game.WaitForScene("MypageScene");
				Assert.DoesNotContain("error ", game.Do("show"));
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	// Codes are limited a day: the fourth of a day gets the code's limit message, and the last
	// code made is the one that counts.
	[Fact]
	public void TheFourthTransferCodeOfADayIsRefused()
	{
		using (var game = Game.AtHome())
		{
			OpenTransferMenu(game);
			var first = CreateCode(game);
			game.Do("tap BackButton");
			var second = CreateCode(game);
			game.Do("tap BackButton");
			Assert.NotEqual(first, second);
			CreateCode(game);
			game.Do("tap BackButton");
			game.WaitForScene("DataTransferMenuScene");
			game.WaitFor("button DataTransferButton");
			game.Do("tap DataTransferButton");
			game.WaitFor("button CreateButton");
			game.Do("tap CreateButton");
			game.WaitFor("１日にデータを引き継げる上限回数に達しました。");
		}
	}

	// From the home screen to the option menu's data transfer menu.
	static void OpenTransferMenu(Game game)
	{
		game.WaitFor("label DayLabel: ");
		game.Do("tap OnTapCloseButton");
		game.Do("tap OnTapOthersMenu");
		game.WaitForScene("MenuScene");
		game.Do("tap OnTapOption");
		game.WaitForScene("OptionMenuScene");
		game.Do("tap OnTapBackup");
	}

	// From the data transfer menu, makes a code and returns it.
	static string CreateCode(Game game)
	{
		game.WaitForScene("DataTransferMenuScene");
		game.WaitFor("button DataTransferButton");
		game.Do("tap DataTransferButton");
		game.WaitFor("button CreateButton");
		game.Do("tap CreateButton");
		var shown = game.WaitFor("label TransferCodeLabel: ");
		return Regex.Match(shown, "label TransferCodeLabel: (.*)\n").Groups[1].Value;
	}

	static void OpenSettings(Game game)
	{
		game.Session.Run(0.5);
		game.Do("tap OnTapCloseButton");
		game.Do("tap OnTapOthersMenu");
		game.WaitForScene("MenuScene");
		game.Do("tap OnTapOption");
		game.WaitForScene("OptionMenuScene");
		game.Do("tap OnTapSetting");
		game.WaitForScene("SettingScene");
	}

	static void CopyDirectory(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (var dir in Directory.GetDirectories(from)) CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
	}
}
