// Stand-in for the game engine (UnityEngine): the device. A fixed 1280x720 screen, no mouse or touch
// pressed; the back key (Escape) is the host's `back` (StandIn.Player.BackKeyDown). Each data
// folder is a device of its own.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 160f; } }
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		// Each data folder is a device of its own: a run with a new folder is another device.
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
				{
					var hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(StandIn.Player.DataDirectory));
					return "stand-in-device-" + System.BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();
				}
			}
		}
		public static string deviceModel { get { return "stand-in"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static string graphicsDeviceName { get { return "stand-in"; } }
		public static string graphicsDeviceVersion { get { return "stand-in"; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int supportedRenderTargetCount { get { return 1; } }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && StandIn.Player.BackKeyDown; }
	}

	// Layers get numbers by name on first use, from 8 up (the first user layer).
	public struct LayerMask
	{
		static readonly List<string> names = new List<string>();

		public static int NameToLayer(string layerName)
		{
			if (!names.Contains(layerName)) names.Add(layerName);
			return 8 + names.IndexOf(layerName);
		}
	}
}
