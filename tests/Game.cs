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
	readonly bool ownData;
	public readonly Host.Session Session;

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

	public void Dispose()
	{
		Session.Dispose();
		AppDomain.Unload(domain);
		if (ownData) try { Directory.Delete(data, true); } catch (IOException) { }
	}
}
