using System;
using System.IO;
using System.Linq;
using Xunit;

public class ResumeTests
{
	// A player who left during a quest battle after its first enemy fell starts again: the title's
	// game start asks whether to resume (CheckTmpBattle), OK resumes the battle through GetTmpBattle
	// and the local save (the quest's names, the first enemy's gold, the characters on the field),
	// and the battle goes on to its win over the second enemy, which ends it on the server.
	[Fact]
	public void OkResumesTheBattleFromTheSave()
	{
		var data = LeftInBattle();
		try
		{
			using (var game = new Game(data: data))
			{
				var shown = ResumeQuestion(game);
				Assert.Contains("前回プレイしていたバトルの中断データが存在します。", shown);
				game.Do("tap Button02");
				game.WaitForScene("BattleMainScene");
				BattleTests.RunUntil(game, "button MenuButton");
				game.Do("tap OnClickBattleStartTap");
				BattleTests.Run(game, 5);
				game.Do("tap OnClickMenuButton");
				shown = BattleTests.RunUntil(game, "label QuestName: 渋谷 2\n");
				Assert.Contains("label DropCoin: 100G\n", shown);
				Assert.DoesNotContain("error ", shown);
				Assert.Equal(1010102, Battle(game)[0]);

				// The second enemy falls too: the result counts the gold of both.
				game.Do("tap OnClickBackToBattleButton");
				ToWin(game);
			}
		}
		finally
		{
			Directory.Delete(data, true);
		}
	}

	// A player who left a battle after its last enemy fell, before the win reached the server,
	// starts again: OK resumes the battle to its win, which EndBattle ends on the server, and the
	// result counts the gold of both enemies.
	[Fact]
	public void ABattleLeftAfterItsLastEnemyResumesToTheWin()
	{
		var data = LeftInBattle(true);
		try
		{
			using (var game = new Game(data: data))
			{
				var shown = ResumeQuestion(game);
				Assert.Equal(1010102, Battle(game)[0]);
				game.Do("tap Button02");
				game.WaitForScene("BattleMainScene");
				ToWin(game);
			}
		}
		finally
		{
			Directory.Delete(data, true);
		}
	}

	// Cancel gives the suspended battle up: RetireBattle ends it on the server, the game goes on
	// to the home screen, and the next start asks no more.
	[Fact]
	public void CancelRetiresTheBattle()
	{
		var data = LeftInBattle();
		try
		{
			using (var game = new Game(data: data))
			{
				ResumeQuestion(game);
				game.Do("tap Button01");
				game.WaitForScene("MypageScene");
				Assert.Equal(0, Battle(game)[0]);
				Assert.DoesNotContain("error ", game.Do("show"));
			}
			using (var game = new Game(data: data))
			{
				game.WaitFor("button GameStart");
				game.Do("tap GameStart");
				game.WaitForScene("MypageScene");
				Assert.DoesNotContain("バトルを再開しますか？", game.Do("show"));
			}
		}
		finally
		{
			Directory.Delete(data, true);
		}
	}

	// A new player whose tutorial is over, who starts a battle of the first area's second stage,
	// sends two characters, sees the first enemy fall (or, with lastEnemy, the second, its gold
	// counted, before the win's EndBattle) and leaves the game; its data folder.
	static string LeftInBattle(bool lastEnemy = false)
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Game.NewPlayer(data, (int)TutorialFlag.EndComment);
		using (var game = new Game(data: data))
		{
			game.WaitFor("button GameStart");
			game.Do("tap GameStart");
			game.WaitForScene("MypageScene");
			BattleTests.ToBattle(game, 1);
			BattleTests.RunUntil(game, "button MenuButton");
			game.Do("tap OnClickBattleStartTap");
			BattleTests.Run(game, 8);
			BattleTests.Sortie(game, 0, 3);
			BattleTests.Sortie(game, 1, 2);
			if (lastEnemy)
			{
				BattleTests.RunUntil(game, "label GetGoldLabel: 200\n");
			}
			else
			{
				BattleTests.Run(game, 20);
				game.Do("tap OnClickMenuButton");
				BattleTests.RunUntil(game, "label DropCoin: 100G\n");
			}
		}
		return data;
	}

	// The win's results, counted up to the gold of both enemies, after EndBattle has ended the
	// server's battle.
	static void ToWin(Game game)
	{
		BattleTests.RunUntil(game, "label PlayerLevel1: ");
		Assert.Equal(0, Battle(game)[0]);
		string shown = null;
		for (int i = 0; i < 30 && !(shown = game.Do("show")).Contains("label TotalGoldLabel: 10200\n"); i++)
		{
			game.Do("tap OnClickOkButton");
			BattleTests.Run(game, 1);
		}
		Assert.Contains("label TotalGoldLabel: 10200\n", shown);
		Assert.DoesNotContain("error ", shown);
	}

	static string ResumeQuestion(Game game)
	{
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		return game.WaitFor("バトルを再開しますか？");
	}

	// The server's battle under way: its quest (0 for none) and the player's grade points.
	static int[] Battle(Game game)
	{
		return game.Session.Server.QuestBattleOf(game.Session.Server.PlayerIds()[0]);
	}
}
