using System;
using System.IO;
using Xunit;

public class LoginTests
{
	// Title with data: a second start with the data of the first logs in as its player. A player
	// whose tutorial is over starts the game on the home screen, its header showing the status
	// the server keeps, and gets the first day's login bonus.
	[Fact]
	public void GameStartLogsInAndOpensTheHomeScreen()
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			string playerId;
			using (var game = new Game(data: data))
			{
				game.WaitFor("一部端末では");
				game.Do("tap Button01");
				game.WaitFor("利用規約");
				game.Do("tap Button02");
				game.WaitFor("button NewGameButton");
				game.Do("tap NewGameButton");
				game.WaitForScene("InitialDownloadScene");
				playerId = game.Session.Server.PlayerIds()[0];
				game.Session.Server.FinishTutorial(playerId, (int)TutorialFlag.EndComment);
			}

			using (var game = new Game(data: data))
			{
				game.WaitFor("プレイヤーID：" + playerId);
				game.Do("tap GameStart");
				game.WaitForScene("MypageScene");
				var shown = game.WaitFor("label DayLabel: 通算[f8f06d]1[-]日目");
				Assert.Contains("label LevelLabel: 1\n", shown);
				Assert.Contains("label GradeLabel: 二等兵\n", shown);
				Assert.Contains("label StonesLabel: 50\n", shown);
				Assert.Contains("label GoldLabel: 10000\n", shown);
				Assert.Contains("label APLabel: 20/20\n", shown);
				Assert.Contains("label PresentBadgeLabel: 1\n", shown);
				Assert.DoesNotContain("error ", shown);
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}
}
