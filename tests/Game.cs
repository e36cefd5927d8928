using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The games run in real time: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One run of the game as the host starts it (stand-in server in-process, boot, frames), in an
// application domain of its own so that each test starts from fresh static state.
public sealed class Game : IDisposable
{
	readonly AppDomain domain;
	readonly string data;
	internal bool ownData;
	public readonly Host.Session Session;
	public string DataDirectory { get { return data; } }

	// data: the saved data of an earlier run to start with (the caller deletes it); by default a
	// new folder, a new player, deleted afterwards.
	public Game(bool boot = true, string data = null)
	{
		ownData = data == null;
		this.data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
		Session = (Host.Session)domain.CreateInstanceAndUnwrap(typeof(Host.Session).Assembly.FullName, typeof(Host.Session).FullName,
			false, 0, null, new object[] { null, this.data }, null, null);
		if (boot) Session.Boot();
	}

	// A new player whose tutorial is over, started again and logged in on the home screen: the
	// first run makes the player and its saved data, the second logs in with them. The data is
	// deleted with the game. prepare, if given, may change the player on the server before the login.
	public static Game AtHome(Action<GameServer.Server, string> prepare = null)
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		NewPlayer(data, (int)TutorialFlag.EndComment, prepare);
		var game = new Game(data: data) { ownData = true };
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		game.WaitForScene("MypageScene");
		return game;
	}

	// A new player in the data folder, made by its first run (the caution, the terms, the new game
	// up to the initial download), with the tutorial steps from 1 to doneUpTo done on the server and
	// prepare, if given, run on its server state.
	public static void NewPlayer(string data, int doneUpTo, Action<GameServer.Server, string> prepare = null)
	{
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
			first.Session.Server.FinishTutorial(id, doneUpTo);
			if (prepare != null) prepare(first.Session.Server, id);
		}
	}

	public string Do(string command)
	{
		return Session.Execute(command);
	}

	// Runs frames until `show` holds the text; fails after the timeout with what was shown.
	public string WaitFor(string text, double seconds = 30)
	{
		var clock = Stopwatch.StartNew();
		string shown;
		while (!(shown = Do("show")).Contains(text))
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "waited for '" + text + "'; the screen shows:\n" + shown);
			Session.Run(0.2);
		}
		return shown;
	}

	public void WaitForScene(string scene, double seconds = 30)
	{
		var clock = Stopwatch.StartNew();
		string scenes;
		while (!(scenes = Do("scenes")).Contains("scene " + scene + "\n"))
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "waited for " + scene + "; the scenes are:\n" + scenes + Do("show"));
			Session.Run(0.2);
		}
	}

	// Runs a test's own call in the game's domain, where the stand-ins are (the store's SetPaid).
	public void InGame(CrossAppDomainDelegate call)
	{
		domain.DoCallBack(call);
	}

	// Runs a test's own call in the game's domain and gives what it left there under the name.
	public object InGame(CrossAppDomainDelegate call, string name)
	{
		domain.DoCallBack(call);
		return domain.GetData(name);
	}

	public void Dispose()
	{
		Session.Dispose();
		AppDomain.Unload(domain);
		if (ownData) try { Directory.Delete(data, true); } catch (IOException) { }
	}
}
