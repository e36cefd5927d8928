using System.Diagnostics;
using Xunit;

public class NewPlayerTests
{
	// Title with no data: the caution dialog, the terms dialog and its page in the web view, then
	// the new game makes the player on the server, loads its data and goes to the initial download.
	[Fact]
	public void ANewGameCreatesThePlayerAndGoesToTheInitialDownload()
	{
		using (var game = new Game())
		{
			game.WaitFor("一部端末では");
			game.Do("tap Button01");
			game.WaitFor("利用規約");
			game.Do("tap Button01");
			game.WaitFor("/storage/Help/rules/android/agreement_android/index.html");
			game.Do("tap OnTapClose");
			game.WaitFor("利用規約");
			game.Do("tap Button02");
			game.WaitFor("button NewGameButton");
			Assert.Empty(game.Session.Server.PlayerIds());

			game.Do("tap NewGameButton");
			game.WaitForScene("InitialDownloadScene");
			var players = game.Session.Server.PlayerIds();
			Assert.Single(players);
			// No tutorial step done yet, and the starter cards of the master data.
			var player = game.Session.Server.PlayerSummary(players[0]);
			Assert.Equal(new string('0', 29), player[0]);
			Assert.Equal("3", player[2]);
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}
}
