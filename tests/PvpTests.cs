using System;
using System.IO;
using Xunit;
using Xunit.Abstractions;

public class PvpTests
{
	readonly ITestOutputHelper output;

	public PvpTests(ITestOutputHelper output)
	{
		this.output = output;
	}

	// A player on the home screen with PvP unlocked and the tutorial steps up to lastFlag done.
	static Game AtHome(TutorialFlag lastFlag)
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		using (var first = new Game(data: data))
		{
			first.WaitFor("一部端末では");
			first.Do("tap Button01");
			first.WaitFor("利用規約");
			first.Do("tap Button02");
			first.WaitFor("button NewGameButton");
			first.Do("tap NewGameButton");
			first.WaitForScene("InitialDownloadScene");
			var id = first.Session.Server.PlayerIds()[0];
			first.Session.Server.FinishTutorial(id, (int)lastFlag);
			first.Session.Server.UnlockPvp(id);
		}
		var game = new Game(data: data) { ownData = true };
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		game.WaitForScene("MypageScene");
		return game;
	}

	[Fact]
	public void Explore()
	{
		using (var game = AtHome(TutorialFlag.SlideshowPvpEntry))
		{
			game.Do("tap OnTapLobby");
			game.Session.Run(5);
			output.WriteLine(game.Do("scenes"));
			output.WriteLine(game.Do("show"));
			foreach (var cmd in (Environment.GetEnvironmentVariable("PVP_CMDS") ?? "").Split(';'))
			{
				if (cmd == "") continue;
				output.WriteLine("> " + cmd);
				if (cmd.StartsWith("run ")) { game.Session.Run(double.Parse(cmd.Substring(4))); continue; }
				output.WriteLine(game.Do(cmd));
			}
		}
	}
}
