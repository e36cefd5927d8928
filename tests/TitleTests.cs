using System;
using System.IO;
using Xunit;

public class TitleTests
{
	// Title with data: once the player has logged in the title shows its buttons. Cache clear asks
	// first and then empties the cache folder (DataStorage.Temp); data transfer opens the code
	// input; the back key asks whether to quit, and yes ends the program.
	[Fact]
	public void TitleButtonsClearTheCacheOpenTheDataTransferAndQuitOnBack()
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			using (var game = new Game(data: data))
			{
				game.WaitFor("一部端末では");
				game.Do("tap Button01");
				game.WaitFor("利用規約");
				game.Do("tap Button02");
				game.WaitFor("button NewGameButton");
				game.Do("tap NewGameButton");
				game.WaitForScene("InitialDownloadScene");
			}

			using (var game = new Game(data: data))
			{
				var shown = game.WaitFor("button DataTransfer");
				Assert.Contains("button CacheClear", shown);
				Assert.Contains("button GameStart", shown);

				var cached = Path.Combine(Path.Combine(data, "cache"), "cached");
				File.WriteAllText(cached, "x");
				game.Do("tap CacheClear");
				game.WaitFor("キャッシュクリア");
				game.Do("tap Button02");
				game.Session.Run(0.5);
				Assert.DoesNotContain("dialog ", game.Do("scenes"));
				Assert.False(File.Exists(cached));

				game.Do("tap DataTransfer");
				shown = game.WaitFor("input TransferCodeField: ");
				Assert.Contains("input UserIDField: ", shown);
				Assert.Contains("scene DataTransferCodeInputScene", game.Do("scenes"));
				game.Do("tap BackButton");
				game.WaitFor("button DataTransfer");

				game.Do("back");
				game.WaitFor("終了しますか？");
				Assert.False(game.Session.Quit);
				game.Do("tap Button02");
				Assert.True(game.Session.Quit);
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	// A reply that reports maintenance leads to the maintenance screen and its page; reconnect
	// keeps it there while the server is in maintenance, and goes back to the title once it is open.
	[Fact]
	public void MaintenanceShowsItsPageAndReconnectReturnsToTheTitleOnceOpen()
	{
		using (var game = new Game())
		{
			game.WaitFor("一部端末では");
			game.Do("tap Button01");
			game.WaitFor("利用規約");
			game.Do("tap Button02");
			game.WaitFor("button NewGameButton");

			game.Session.Server.Maintenance = true;
			game.Do("tap NewGameButton");
			var shown = game.WaitFor("webview ");
			Assert.Contains("/storage/Maintenance/index.html?r=", shown);
			Assert.Contains("button ReconnectButton", shown);
			Assert.Contains("scene MaintenanceScene", game.Do("scenes"));
			Assert.Empty(game.Session.Server.PlayerIds());

			game.Do("tap ReconnectButton");
			game.Session.Run(1);
			Assert.Contains("scene MaintenanceScene", game.Do("scenes"));
			Assert.Contains("webview ", game.Do("show"));

			// Reconnect is locked for three seconds after each check.
			game.Session.Server.Maintenance = false;
			game.Session.Run(2.5);
			game.Do("tap ReconnectButton");
			game.WaitFor("一部端末では");
			Assert.Contains("scene TitleScene", game.Do("scenes"));
		}
	}
}
