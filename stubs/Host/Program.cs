// Stand-in for the engine player: a console program that boots the game from BootScene, runs
// frames (about 30 a second) and takes typed commands on standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Host
{
	static class Program
	{
		static int Main(string[] args)
		{
			string server = null, data = "data";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--server") server = args[i + 1];
				else if (args[i] == "--data") data = args[i + 1];
			}
			using (var session = new Session(server, data))
			{
				session.Boot();
				var lines = new BlockingCollection<string>();
				new Thread(() =>
				{
					string line;
					while ((line = Console.ReadLine()) != null) lines.Add(line);
					lines.CompleteAdding();
				}) { IsBackground = true }.Start();
				var clock = Stopwatch.StartNew();
				while (!session.Quit)
				{
					string line;
					if (lines.TryTake(out line))
					{
						Console.Out.Write(session.Execute(line));
						Console.Out.Flush();
					}
					else if (lines.IsCompleted) break;
					session.RunFrame();
					var sleep = (int)(session.FrameMilliseconds - clock.ElapsedMilliseconds);
					if (sleep > 0) Thread.Sleep(sleep);
					clock.Restart();
				}
			}
			return 0;
		}
	}
}
