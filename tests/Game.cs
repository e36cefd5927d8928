using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// One run of the game as the host starts it (stand-in server in-process, boot, frames), in an
// application domain of its own so that each test starts from fresh static state.
public sealed class Game : IDisposable
{
	readonly AppDomain domain;
	readonly string data;
	public readonly Host.Session Session;

	public Game(bool boot = true)
	{
		data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
		Session = (Host.Session)domain.CreateInstanceAndUnwrap(typeof(Host.Session).Assembly.FullName, typeof(Host.Session).FullName,
			false, 0, null, new object[] { null, data }, null, null);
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
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}
