using Xunit;

public class BootTests
{
	// A new player's first start: the boot checks the version, the notes scene hands over to the
	// title, and the caution and terms dialogs lead to the new game's choices.
	[Fact]
	public void BootReachesTheTitleAndANewPlayerTapsThroughItsDialogs()
	{
		using (var game = new Game())
		{
			var shown = game.WaitFor("一部端末では");
			Assert.Contains("button Button01", shown);
			var scenes = game.Do("scenes");
			Assert.Contains("scene TitleScene", scenes);
			Assert.Contains("scene CommonUI", scenes);

			Assert.Equal("ok\n", game.Do("tap Button01"));
			game.WaitFor("利用規約");
			Assert.Equal("ok\n", game.Do("tap Button02"));
			game.WaitFor("button NewGameButton");
			Assert.Contains("scene NewGameScene", game.Do("scenes"));
		}
	}

	// With the server down the version check is retried every second; once the server is back the
	// boot goes on to the title.
	[Fact]
	public void BootRetriesTheVersionCheckUntilTheServerAnswers()
	{
		using (var game = new Game(boot: false))
		{
			var port = game.Session.Server.Port;
			game.Session.Server.Stop();
			game.Session.Boot();
			game.Session.Run(3);
			Assert.DoesNotContain("scene TitleScene", game.Do("scenes"));
			Assert.DoesNotContain("エラー", game.Do("show"));

			game.Session.Server.Start(port);
			game.WaitFor("一部端末では");
		}
	}
}
