using System;
using System.IO;
using System.Linq;
using Xunit;

public class PvpTests
{
	// A player on the home screen with the tutorial steps up to lastFlag done and PvP unlocked by
	// the server's hook: clearing the quest that opens PvP takes a whole battle, which one test
	// (TheQuestThatOpensPvpLeadsToTheLobbyTutorialTheTeamAndTheEntry) plays. Without unlock, the
	// story is cleared up to that quest, and the day has no defense periods (the quest screen is then
	// the same at any hour). Either way the player has the cards that 渋谷 2 and 3 drop (a PvP team
	// takes five characters).
	internal static Game AtHome(TutorialFlag lastFlag, string data = null, bool unlock = true)
	{
		data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Game.NewPlayer(data, (int)lastFlag, (server, id) =>
		{
			if (unlock) server.UnlockPvp(id);
			else
			{
				server.ClearQuests(id, 1010101, 1010102, 1010103, 1020101, 1020102);
				server.SetVampireCall(id, null);
			}
			server.GiveCard(id, 101001102);
			server.GiveCard(id, 101002201);
		});
		var game = new Game(data: data) { ownData = true };
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		game.WaitForScene("MypageScene");
		return game;
	}

	internal static string Lobby(Game game)
	{
		game.Do("tap OnTapLobby");
		game.WaitForScene("LobbyPvpScene");
		return game.WaitFor("label Caption1: 第1回 特務演習");
	}

	// Auto selection fills the team, then back and the leader dialog's OK save it.
	internal static string SaveTeam(Game game)
	{
		game.Do("tap EditTeam");
		game.WaitFor("button SelectTogether");
		game.Do("tap AutoSelect");
		game.WaitFor("button Best");
		game.Do("tap Best");
		game.WaitFor("label TotalCost: 33/100");
		game.Do("tap Back");
		game.WaitFor("button OK");
		game.Do("tap OK");
		game.WaitForScene("LobbyPvpScene");
		return game.WaitFor("label Caption: Eリーグ");
	}

	// The lobby from the home screen: the season's title and the player's league (none before a
	// team is saved) from GetPvpMypageData, and the record window's rows.
	[Fact]
	public void TheLobbyShowsTheSeasonTheLeagueAndTheRecord()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			var shown = Lobby(game);
			Assert.Contains("label Caption2: リーグ戦開催中", shown);
			Assert.Contains("label Caption: 未所属", shown);
			Assert.Contains("label Rank: 未参加", shown);
			game.Do("tap Record");
			shown = game.WaitFor("label NodeCaption: 累計バトル回数");
			Assert.Contains("label NodeLabel: 記録なし", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The team edit: auto selection chooses the members, a bad name gets the code's message, and
	// the leader dialog saves the team with SetPvpPartyData; the server holds it, the lobby shows
	// the league it entered, and the team edit shows it again from the player's data; a member's
	// icon opens the one-member picker, whose choice is saved.
	[Fact]
	public void TheTeamIsChosenNamedAndSaved()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			Lobby(game);
			game.Do("tap EditTeam");
			game.WaitFor("button SelectTogether");
			game.Do("tap EditName");
			game.Do("type InputField 部隊!");
			game.Do("tap OK");
			game.WaitFor("label MessageLabel: 不正な文字が含まれています。");
			game.Do("tap Button01");
			game.Do("back");
			game.Do("tap Back");
			game.WaitFor("部隊メンバー不足");
			game.Do("tap Button01");

			var shown = SaveTeam(game);
			Assert.Contains("label Rank: 1", shown);
			Assert.Contains("label Point: 1000 pt", shown);
			var party = game.Session.Server.PvpSummary(game.Session.Server.PlayerIds()[0]);
			Assert.Equal("特務部隊", party[0]);
			Assert.Equal("1", party[1]);
			Assert.DoesNotContain("0", party.Skip(2).Take(5));

			game.Do("tap EditTeam");
			shown = game.WaitFor("label TotalCost: 33/100");
			Assert.Contains("label TotalAttack: 660", shown);
			Assert.DoesNotContain("error ", shown);

			// The leader's icon opens the one-member picker; a member put in the leader's place
			// changes places with the leader, and the leader dialog's OK saves it.
			var before = party.Skip(2).Take(5).ToArray();
			game.Do("tap PlayerCardIcon.OnClick");
			game.WaitForScene("PartyMemberSelectPvpScene");
			game.WaitFor("label CostLabel: ");
			game.Do("tap \"Card 0001.OnClick\"");
			game.WaitForScene("PartyEditPvpScene");
			game.WaitFor("label TotalCost: 33/100");
			game.Do("tap Back");
			game.WaitFor("button OK");
			game.Do("tap OK");
			game.WaitForScene("LobbyPvpScene");
			var saved = game.Session.Server.PvpSummary(game.Session.Server.PlayerIds()[0]).Skip(2).Take(5).ToArray();
			Assert.NotEqual(before[0], saved[0]);
			Assert.Equal(before[0], saved[Array.IndexOf(before, saved[0])]);
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The history with no battle fought: GetPvpBattleHistory answers 100022 and the list stays empty.
	[Fact]
	public void TheHistoryWithoutBattlesIsEmpty()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			Lobby(game);
			game.Do("tap History");
			game.WaitForScene("CompetitionHistoryPvpScene");
			game.Session.Run(1);
			var shown = game.Do("show");
			Assert.DoesNotContain("error ", shown);
			Assert.DoesNotContain("LoginName", shown);
		}
	}

	// The history while the server is in maintenance: GetPvpBattleHistory's error goes to the
	// error handler, which leads to the maintenance screen.
	[Fact]
	public void TheHistoryInMaintenanceLeadsToTheMaintenanceScreen()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			Lobby(game);
			game.Do("maintenance on");
			game.Do("tap History");
			game.WaitForScene("MaintenanceScene");
		}
	}

	static string Rivals(Game game)
	{
		game.Do("tap Entry");
		game.WaitForScene("OpponentSelectionPvpScene");
		return game.WaitFor("label Name: 演習兵C");
	}

	static string[] Summary(Game game)
	{
		return game.Session.Server.PvpSummary(game.Session.Server.PlayerIds()[0]);
	}

	static int Point(Game game)
	{
		return int.Parse(Summary(game).First(s => s.StartsWith("point ")).Substring(6));
	}

	// The battle as a player fights it: the opponent's info closes after its delay, then every
	// second the unison button is tapped (a full gauge's unison attack) and so is a panel whose
	// strength is 5 (its gauge full, 20/20: a special skill), until the scene list holds end (a
	// time-up is 180 s of game time). Frames run as fast as they come.
	static string Fight(Game game, string end)
	{
		game.WaitFor("label OpponentTeamName: 演習兵A隊");
		BattleTests.Run(game, 1.5);
		game.Do("tap OnClickCloseButton");
		var shown = game.Do("show");
		var errors = "";
		for (var clock = System.Diagnostics.Stopwatch.StartNew(); !game.Do("scenes").Contains(end); shown = game.Do("show"))
		{
			Assert.True(clock.Elapsed.TotalSeconds < 120, "waited for " + end + "; the screen shows:\n" + shown);
			errors += string.Join("\n", shown.Split('\n').Where(line => line.StartsWith("error ")).ToArray());
			game.Do("tap OnClickUnisonButton");
			for (int i = 0; i < 5; i++)
			{
				if (shown.Contains("label " + i + "_CostNumeratorLabel: 20\nlabel " + i + "_CostDenominatorLabel: 20\n")) game.Do("tap " + i + "_CharacterInfoPanel");
			}
			BattleTests.Run(game, 1);
		}
		// The screen at the end, and the errors shown on the way.
		return shown + errors;
	}

	// After the battle: the result dialog closes on a tap, the reward dialog counts up
	// EndPvpBattle's points (the server's change of the player's points), and its last tap goes
	// back to the lobby, which shows the points.
	static string Rewards(Game game)
	{
		var change = Math.Abs(Point(game) - 1000);
		while (!game.Do("scenes").Contains("dialog RewardDialog"))
		{
			BattleTests.Run(game, 1);
			game.Do("tap OnTapScreen");
		}
		var shown = BattleTests.RunUntil(game, "label TotalPoint: " + change + " pt");
		Assert.Contains("label CostTicket: 1\n", shown);
		Assert.Contains("label LeagueBonus: 1.0\n", shown);
		for (var clock = System.Diagnostics.Stopwatch.StartNew(); !game.Do("scenes").Contains("scene LobbyPvpScene\n"); game.Session.Run(0.5))
		{
			Assert.True(clock.Elapsed.TotalSeconds < 30, game.Do("show"));
			game.Do("tap OnTapScreen");
		}
		shown = game.WaitFor("label Point: " + Point(game) + " pt");
		Assert.Contains("battles 1", Summary(game));
		Assert.Contains("tmp 0", Summary(game));
		return shown;
	}

	// The rival selection: GetPvpRivalList's rivals above, level with and below the player; the
	// doping item bought with BuyProduct when none is owned and then used, the PvP item's dialog;
	// choosing a rival begins the battle on the server, which takes the AP, the item and the gold.
	// The battle runs to the kill count or time-up (the opponent's AI, the player's unison attacks
	// and special skills), EndPvpBattle counts it and the result and reward dialogs show it.
	[Fact]
	public void RivalsAreListedItemsChosenAndTheBattleBegun()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			Lobby(game);
			SaveTeam(game);
			var shown = Rivals(game);
			Assert.Contains("label Point: 1150", shown);
			Assert.Contains("label Point: 1000", shown);
			Assert.Contains("label Point: 850", shown);
			Assert.Contains("label DopingCount: 0", shown);

			game.Do("tap Doping");
			game.WaitFor("《鬼呪》促進薬が不足しています。");
			game.Do("tap Button02");
			game.WaitFor("label DopingCount: 1");
			game.Do("tap Doping");
			game.WaitFor("label DopingCount: 0");
			game.Do("tap PVPItem");
			game.WaitFor("ゴールドを[FF0000]500[-]消費して");
			game.Do("tap OK");
			shown = game.WaitFor("label PVPItemCount: 1");
			Assert.Contains("stones 49", Summary(game));
			Assert.DoesNotContain("error ", shown);

			game.Do("tap Entry");
			game.WaitForScene("BattlePvpScene");
			var summary = Summary(game);
			Assert.Contains("tmp 2", summary);
			Assert.Contains("items 1", summary);
			Assert.Contains("gold 9500", summary);

			shown = Fight(game, "dialog ResultDialog");
			Assert.Contains("label OpponentTeamName: 演習兵A隊", shown);
			Assert.DoesNotContain("error ", shown);
			shown = Rewards(game);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// With no PvP AP left, choosing a rival offers the refill: one stone (ExchangeStone) fills it.
	[Fact]
	public void ShortApIsRefilledWithAStone()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			Lobby(game);
			SaveTeam(game);
			game.Session.Server.SpendPvpAp(game.Session.Server.PlayerIds()[0]);
			game.Do("back");
			game.WaitForScene("MypageScene");
			Lobby(game);
			Rivals(game);
			game.Do("tap Entry");
			game.WaitFor("挑戦状が不足しています。");
			game.Do("tap Button02");
			var shown = game.WaitFor("label APLabel: 5/5");
			Assert.Contains("stones 49", Summary(game));
			Assert.Contains("scene OpponentSelectionPvpScene", game.Do("scenes"));
			Assert.DoesNotContain("error ", shown);
		}
	}

	// A PvP battle begun, played by inBattle and left unfinished as the game quits; the next start
	// is at the title's resume question.
	static Game Unfinished(Action<Game> inBattle)
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		using (var first = AtHome(TutorialFlag.SlideshowPvpEntry, data))
		{
			first.ownData = false;
			Lobby(first);
			SaveTeam(first);
			Rivals(first);
			first.Do("tap Entry");
			first.WaitForScene("BattlePvpScene");
			inBattle(first);
		}
		var game = new Game(data: data) { ownData = true };
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		game.WaitFor("中断状態から再開しますか？");
		return game;
	}

	// A PvP battle left unfinished (the game quit during it): the next start's title offers to
	// resume it; cancelling retires it (RetirePvpBattle), a loss that the lobby counts and the
	// history lists with the rival.
	[Fact]
	public void TheTitleOffersAnUnfinishedBattleAndItsRetireIsInTheHistory()
	{
		using (var game = Unfinished(first => first.WaitFor("label OpponentPartyName: 演習兵A隊")))
		{
			game.Do("tap Button01");
			game.WaitForScene("MypageScene");
			Assert.Contains("tmp 0", Summary(game));
			Assert.Contains("battles 1", Summary(game));

			var shown = Lobby(game);
			Assert.Contains("label BattleCount: 0勝　1敗", shown);
			Assert.Contains("label Point: 980 pt", shown);
			game.Do("tap History");
			game.WaitForScene("CompetitionHistoryPvpScene");
			shown = game.WaitFor("label PlayerName: 演習兵A");
			Assert.Contains("label TeamName: 演習兵A隊", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The server goes into maintenance as a battle ends, so EndPvpBattle fails after the local
	// save kept the end; the game is quit. The next start's title offers the battle, OK resumes it
	// (GetPvpTmpBattle and the local save): it ends at once, no one defeated since, with the time
	// and kills saved, and EndPvpBattle counts it.
	[Fact]
	public void AnUnfinishedBattleResumesFromItsLocalSave()
	{
		using (var game = Unfinished(first =>
		{
			first.Do("maintenance on");
			Fight(first, "scene MaintenanceScene");
			Assert.Contains("tmp 2", Summary(first));
		}))
		{
			game.Do("tap Button02");
			game.WaitForScene("BattlePvpScene");
			game.WaitFor("label OpponentTeamName: 演習兵A隊");
			BattleTests.Run(game, 1.5);
			game.Do("tap OnClickCloseButton");
			for (int i = 0; i < 6 && !game.Do("scenes").Contains("dialog ResultDialog"); i++) BattleTests.Run(game, 1);
			Assert.Contains("dialog ResultDialog", game.Do("scenes"));
			var ended = game.Do("show");
			Assert.DoesNotContain("label TimeLeft: 180\n", ended);
			Assert.DoesNotContain("Kill", ended);
			var shown = Rewards(game);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// PvP locked (the lock message) until the story's chapter 3, 新宿 1, is cleared in its battle;
	// back home the unlock notice comes up. The lobby's first visit: its slides page through, and
	// the messages lead to the team edit, the saved team sends the lobby's tutorial step, and back
	// in the lobby the entry tutorial follows.
	[Fact]
	public void TheQuestThatOpensPvpLeadsToTheLobbyTutorialTheTeamAndTheEntry()
	{
		using (var game = AtHome(TutorialFlag.EndComment, unlock: false))
		{
			game.Do("tap OnTapLobby");
			game.WaitFor("label CaptionLabel: モードロック中");
			game.Do("tap Button01");
			game.Do("tap OnTapQuest");
			game.WaitFor("label Title: 第1章　名古屋\n");
			// After the newly listed areas' notice, the second world's notice and the defense's slides
			// come up, as 原宿 is cleared.
			game.WaitFor("button NagoyaUnlockDialog");
			Slides(game, 5);
			game.Do("tap NagoyaUnlockDialog");
			game.Do("tap StoryButton");
			game.Do("tap AreaSelectionStory.SetTarget 2");
			game.WaitFor("label Title: 第3章　新宿\n");
			game.Do("tap InitActiveBanner");
			game.WaitFor("label Title: 新宿 1\n");
			game.Do("tap QuestBanner0");
			game.WaitForScene("SupportSelectionScene");
			game.Do("tap OnTapSupportUnnecessary");
			game.WaitFor("label ConsumptionStaminaNumber: ");
			game.Do("tap OnClickSortie");
			game.WaitForScene("BattleMainScene");
			BattleTests.RunUntil(game, "button MenuButton");
			game.Do("tap OnClickBattleStartTap");
			BattleTests.Run(game, 8);
			BattleTests.Sortie(game, 0, 3);
			BattleTests.Sortie(game, 1, 2);
			BattleTests.RunUntil(game, "label PlayerLevel1: Rank.");
			for (int i = 0; i < 40 && !game.Do("scenes").Contains("scene MypageScene\n"); i++)
			{
				game.Do(game.Do("scenes").Contains("scene QuestScene\n") ? "back" : "tap OnClickOkButton");
				BattleTests.Run(game, 1);
			}
			game.WaitFor("button PVPUnlockDialogPrefab");
			game.Do("tap PVPUnlockDialogPrefab");

			Lobby(game);
			Slides(game, 7);
			game.WaitFor("label Text: ここは「日本帝鬼軍・特務演習」のロビーです。");
			game.Do("tap Lock");
			game.WaitFor("専用の特務部隊が必要です。");
			game.Do("tap Lock");
			game.WaitFor("「特務部隊編成」をタップしましょう。");
			game.Do("tap EditTeam");
			game.WaitFor("「まとめて選択」で部隊に入れるキャラクターを５体選びましょう。");
			game.Do("tap SelectTogether");
			game.WaitForScene("PartyBandSelectPvpScene");
			game.Do("tap OnTapBack");
			game.WaitForScene("PartyEditPvpScene");
			SaveTeam(game);
			var shown = game.WaitFor("特務部隊の編成が完了し、演習へのエントリーが済みました。");
			Assert.Equal('1', game.Session.Server.PlayerSummary(game.Session.Server.PlayerIds()[0])[0][(int)TutorialFlag.SlideshowLobby - 1]);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// A league change plays its panel with the league left and the new one, once; the help's
	// slides and the reward dialog with a tab a league, the player's chosen.
	[Fact]
	public void ALeagueChangePlaysItsPanelOnceAndHelpAndRewardsOpen()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			Lobby(game);
			SaveTeam(game);
			game.Session.Server.MovePvpLeague(game.Session.Server.PlayerIds()[0], 2);
			game.Do("back");
			game.WaitForScene("MypageScene");
			var shown = Lobby(game);
			Assert.Contains("label PrevRank: Eリーグ", shown);
			Assert.Contains("label CurrentRank: Dリーグ", shown);
			game.Session.Run(3);
			game.Do("tap RankChangeClose");
			game.Session.Run(0.5);
			var closed = game.Do("show");
			Assert.False(closed.Contains("RankChangeClose"), closed);
			game.Do("back");
			game.WaitForScene("MypageScene");
			shown = Lobby(game);
			Assert.Contains("label Caption: Dリーグ", shown);
			Assert.False(shown.Contains("PrevRank"), shown);

			game.Do("tap Help");
			Slides(game, 9);
			game.Do("tap Reward");
			game.WaitFor("button Tab_04");
			game.Session.Run(0.5);
			shown = game.Do("show");
			Assert.Contains("button Tab_00", shown);
			Assert.DoesNotContain("button Tab_01", shown);
			// The web view shows the league's page from the storage server.
			var page = shown.Split('\n').Single(line => line.StartsWith("webview ")).Substring(8);
			Assert.Contains("/storage/Pvp/reward/d.html?", page);
			Assert.Contains("Dリーグ報酬", new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(page));
		}
	}

	// Taps through a slide show of count slides: it stays open until the last slide's tap.
	static void Slides(Game game, int count)
	{
		for (int i = 0; i < count; i++)
		{
			for (int j = 0; j < 50 && !game.Do("scenes").Contains("dialog SlideDialogPrefab\n"); j++) game.Session.Run(0.2);
			Assert.Contains("dialog SlideDialogPrefab\n", game.Do("scenes"));
			game.Do("tap OnTapSlide");
		}
		game.Session.Run(0.5);
		Assert.DoesNotContain("dialog SlideDialogPrefab\n", game.Do("scenes"));
	}
}
