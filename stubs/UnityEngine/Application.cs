// Stand-in for the game engine (UnityEngine): Application. Scenes load at once (see
// StandIn.Scenes), an asynchronous load with the loaded objects started; the data folders are
// under the host's data directory.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool genuine { get { return true; } }
		public static bool QuitRequested;
		public static int targetFrameRate = 30;
		public static bool runInBackground;

		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string dataPath { get { return Folder("data"); } }
		public static string streamingAssetsPath { get { return Folder("streaming"); } }

		static string Folder(string name)
		{
			var path = Path.Combine(StandIn.Player.DataDirectory, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string loadedLevelName
		{
			get { return StandIn.Scenes.Current; }
		}

		public static void LoadLevel(string name) { StandIn.Scenes.Load(name, false); }

		public static void LoadLevelAdditive(string name) { StandIn.Scenes.Load(name, true); }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			StandIn.Scenes.Load(name, false);
			return Loaded();
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			StandIn.Scenes.Load(name, true);
			return Loaded();
		}

		// An asynchronous load is done at once; as with the engine's, which is done from a later
		// frame on, the loaded objects' Start has run by the time the caller goes on.
		static AsyncOperation Loaded()
		{
			StandIn.Player.StartNew();
			return new AsyncOperation { isDone = true };
		}

		public static void Quit() { QuitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}
}
