using System;
using System.Text.RegularExpressions;
using Xunit;

public class RankingTests
{
	// A player on the home screen with PvP open (by the server's hook: clearing the quest that opens
	// it takes a whole battle) and its tutorial done; prepare adds the other players and the points
	// on the server.
	static Game AtHome(Action<GameServer.Server, string> prepare)
	{
		return Game.AtHome((server, id) =>
		{
			server.UnlockPvp(id);
			server.FinishTutorial(id, (int)TutorialFlag.SlideshowPvpEntry);
			if (prepare != null) prepare(server, id);
		});
	}

	// The ranking select screen from the home screen's record menu.
	static string Select(Game game)
	{
		game.Do("tap OnTapRecordMenu");
		game.WaitForScene("RecordMenuScene");
		game.Do("tap OnTapRanking");
		game.WaitForScene("RankingSelectScene");
		return game.WaitFor("label caption: 第1回 特務演習");
	}

	static string Term(DateTime start, DateTime end)
	{
		return "label term: " + start.ToString("yyyy/M/d H:mm") + "～" + end.ToString("yyyy/M/d H:mm");
	}

	static int Count(string shown, string text)
	{
		return Regex.Matches(shown, Regex.Escape(text)).Count;
	}

	// The record menu's ranking entry: GetRankingList's running rankings (the event, the defense
	// and the PvP season of this week), the results tab's finished one, and back to the menu.
	[Fact]
	public void TheRecordMenuShowsTheRunningAndFinishedRankings()
	{
		using (var game = AtHome(null))
		{
			var shown = Select(game);
			var week = Term(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(6).AddHours(22));
			Assert.Equal(3, Count(shown, week));
			game.Do("tap OnClickResultTab");
			shown = game.WaitFor(Term(DateTime.Today.AddDays(-15), DateTime.Today.AddDays(-8).AddHours(22)));
			Assert.DoesNotContain(week, shown);
			game.Do("tap OnTapBack");
			game.WaitForScene("RecordMenuScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The quest screen's ranking button opens the rankings (back goes to the record menu, as the
	// code says), and the PvP lobby's opens them with back to the lobby.
	[Fact]
	public void TheQuestScreenAndTheLobbyOpenTheRankings()
	{
		using (var game = AtHome(null))
		{
			game.Do("tap OnTapQuest");
			game.WaitFor("button RankingButton");
			game.Do("tap RankingButton");
			game.WaitForScene("RankingSelectScene");
			game.WaitFor("label caption: 第1回 特務演習");
			game.Do("tap OnTapBack");
			game.WaitForScene("RecordMenuScene");
			game.Do("tap OnTapBack");
			game.WaitForScene("MypageScene");

			game.Do("tap OnTapLobby");
			game.WaitFor("button Ranking");
			game.Do("tap Ranking");
			game.WaitForScene("RankingSelectScene");
			game.WaitFor("label caption: 第1回 特務演習");
			game.Do("back");
			game.WaitForScene("LobbyPvpScene");
			Assert.DoesNotContain("error ", game.WaitFor("button Ranking"));
		}
	}

	// The running event ranking from GetRankingInfo: the entrants by points with the player's row
	// in third place, its reward page in the web view, the finished ranking with the player first,
	// and a leader card's detail.
	[Fact]
	public void TheCurrentAndLastRankingsShowThePlayersPlace()
	{
		using (var game = AtHome((server, id) =>
		{
			server.AddPlayers("上位", 2, 2, 500);
			server.SetRankingPoint(id, 2, 450);
			server.AddPlayers("下位", 1, 2, 300);
			server.AddPlayers("前回", 1, 1, 900);
			server.SetRankingPoint(id, 1, 1000);
		}))
		{
			Select(game);
			game.Do("tap BannerPrefab001.OnClick");
			var shown = game.WaitFor("label titleLabel: 第2回 吸血鬼討伐ランキング");
			Assert.Equal(4, Count(shown, "label rankLabel: "));
			Assert.True(shown.IndexOf("label nameLabel: 上位2") < shown.IndexOf("label rankLabel: 3位"));
			Assert.True(shown.IndexOf("label rankLabel: 3位") < shown.IndexOf("label pointLabel: 450"));
			Assert.True(shown.IndexOf("label pointLabel: 450") < shown.IndexOf("label nameLabel: 下位1"));
			Assert.Equal(1, Count(shown, "sprite background: ranking_list_player"));

			game.Do("tap OnClickReward");
			shown = game.WaitFor("webview ");
			Assert.Contains("/storage/Ranking/event_reward/index.html?ym=" + DateTime.Today.AddDays(-1).ToString("yyyyMM") + "&id=2\n", shown);
			game.Do("back");
			Assert.DoesNotContain("webview ", game.Do("show"));

			game.Do("tap OnTapBack");
			game.WaitForScene("RankingSelectScene");
			game.WaitFor("label caption: 第1回 特務演習");
			game.Do("tap OnClickResultTab");
			game.Do("tap BannerPrefab_001.OnClick");
			shown = game.WaitFor("label titleLabel: 第1回 吸血鬼討伐ランキング");
			Assert.True(shown.IndexOf("label rankLabel: 1位") < shown.IndexOf("label pointLabel: 1000"));
			Assert.True(shown.IndexOf("label pointLabel: 1000") < shown.IndexOf("label nameLabel: 前回1"));

			// The first row's leader card opens its detail.
			game.Do("tap RankingListColumn.OnClick");
			game.WaitForScene("CharacterDetailScene");
			shown = game.WaitFor("label NameLabel: ");
			Assert.DoesNotContain("error ", shown);
		}
	}

	// With 1002 entrants the first page holds 100; the player's own place (1002nd) is a page of its
	// own, and the rank select dialog's second range jumps to the 1001st.
	[Fact]
	public void TheRankSelectJumpsToARangeAndThePlayersPlace()
	{
		using (var game = AtHome((server, id) =>
		{
			server.AddPlayers("兵", 1001, 2, 5000);
			server.SetRankingPoint(id, 2, 3000);
		}))
		{
			Select(game);
			game.Do("tap BannerPrefab001.OnClick");
			var shown = game.WaitFor("label titleLabel: 第2回 吸血鬼討伐ランキング");
			Assert.Equal(100, Count(shown, "label rankLabel: "));
			Assert.Contains("label rankLabel: 100位\n", shown);

			game.Do("tap OnClickSelectPlayer");
			shown = game.WaitFor("label rankLabel: 1002位");
			Assert.Equal(1, Count(shown, "label rankLabel: "));
			Assert.Contains("label pointLabel: 3000", shown);

			game.Do("tap OnClickSelect");
			shown = game.WaitFor("label label: 1001位～");
			Assert.Contains("label label: 1位～", shown);
			game.Do("tap ColumnPrefab_001001.OnClick");
			shown = game.WaitFor("label rankLabel: 1001位");
			Assert.Equal(2, Count(shown, "label rankLabel: "));
			Assert.Contains("label nameLabel: 兵1001", shown);
			Assert.DoesNotContain("label label: ", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The PvP season's banner opens GetPvpRankingDataList of the player's league (E), the player
	// second; a league button of the selector changes to that league (B).
	[Fact]
	public void ThePvpRankingShowsALeagueAndTheSelectorChangesIt()
	{
		using (var game = AtHome((server, id) =>
		{
			var e = server.AddPlayers("E兵", 2, 0, 0);
			server.SetPvpPoint(e[0], 1, 1150);
			server.SetPvpPoint(id, 1, 1100);
			server.SetPvpPoint(e[1], 1, 1000);
			var b = server.AddPlayers("B兵", 1, 0, 0);
			server.SetPvpPoint(b[0], 4, 1700);
		}))
		{
			Select(game);
			game.Do("tap BannerPrefab003.OnClick");
			game.WaitForScene("RankingPvpScene");
			var shown = game.WaitFor("label nameLabel: E兵1");
			Assert.Equal(3, Count(shown, "label leagueName: Eリーグ"));
			Assert.True(shown.IndexOf("label nameLabel: E兵1") < shown.IndexOf("label pointLabel: 1100 pt"));
			Assert.True(shown.IndexOf("label pointLabel: 1100 pt") < shown.IndexOf("label nameLabel: E兵2"));
			Assert.DoesNotContain("B兵1", shown);

			// The selector snaps into place once the loading overlay closes and drops a tap while it moves.
			game.Do("wait 0.5");
			game.Do("tap LeagueButton.OnClick");
			shown = game.WaitFor("label nameLabel: B兵1");
			Assert.Contains("label leagueName: Bリーグ", shown);
			Assert.Contains("label pointLabel: 1700 pt", shown);
			Assert.DoesNotContain("E兵", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}
}
