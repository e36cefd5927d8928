// Stand-in for the game engine (UnityEngine): the log, written to standard error. The host reads
// LastError for what went wrong.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool Quiet;
		public static Action<string, Exception> Logged;

		static void Write(string level, object message, Exception e)
		{
			if (Logged != null) Logged(level, e);
			if (!Quiet) Console.Error.WriteLine("[" + level + "] " + message);
		}

		public static void Log(object message) { Write("log", message, null); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write("warning", message, null); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Write("error", message, null); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception e) { Write("exception", e, e); }
		public static void LogException(Exception e, Object context) { LogException(e); }
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
		/// <summary>
		/// Break and DrawLine do nothing, and isDebugBuild is always true here. In Unity, Break
		/// pauses the editor and isDebugBuild is false in release players.
		/// </summary>
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static bool isDebugBuild { get { return true; } }
	}
}
