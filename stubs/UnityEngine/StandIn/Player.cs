// Stand-in for the game engine (UnityEngine): the player loop that the host drives. It holds the
// scene's root objects and the live behaviours, and runs one frame at a time: Start, Update,
// coroutines, LateUpdate, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	public static class Player
	{
		internal static readonly List<GameObject> Roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<float, Action>> delayed = new List<KeyValuePair<float, Action>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		// Where PlayerPrefs and Application.persistentDataPath keep their files.
		public static string DataDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-data");

		// Where Resources.Load finds text assets (<path>.txt, .bytes, .xml or .json); null: none.
		public static string ResourcesDirectory;

		// Set by the back key for one frame.
		public static bool BackKeyDown;

		public static IEnumerable<GameObject> RootObjects { get { return Roots.ToArray(); } }

		internal static void AddRoot(GameObject go)
		{
			if (!Roots.Contains(go)) Roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			Roots.Remove(go);
		}

		internal static void Register(MonoBehaviour mb)
		{
			if (mb != null) behaviours.Add(mb);
		}

		internal static void Unregister(MonoBehaviour mb)
		{
			behaviours.Remove(mb);
		}

		internal static void Delay(float seconds, Action action)
		{
			delayed.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
		}

		// Calls a message (a method of that name with no parameter, or with one) on a behaviour.
		public static object Invoke(object target, string name, object arg)
		{
			var type = target.GetType();
			var key = type.FullName + ":" + name + ":" + (arg != null);
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (var t = type; t != null && m == null; t = t.BaseType)
				{
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1)
						.OrderBy(x => x.GetParameters().Length == (arg != null ? 1 : 0) ? 0 : 1)
						.FirstOrDefault();
				}
				methods[key] = m;
			}
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// One frame: Start for behaviours new since the last one, Update, coroutines, LateUpdate.
		public static void Tick(float deltaTime)
		{
			Time.Advance(deltaTime);
			foreach (var d in delayed.Where(x => x.Key <= Time.time).ToArray())
			{
				delayed.Remove(d);
				d.Value();
			}
			var live = StartNew();
			foreach (var mb in live)
			{
				if (mb.started && mb.isActiveAndEnabled) Invoke(mb, "Update", null);
			}
			Coroutines.Step();
			foreach (var mb in live)
			{
				if (mb.started && mb.isActiveAndEnabled) Invoke(mb, "LateUpdate", null);
			}
			BackKeyDown = false;
		}

		// Start for the live behaviours that have not started; the live behaviours.
		internal static MonoBehaviour[] StartNew()
		{
			var live = behaviours.ToArray();
			foreach (var mb in live)
			{
				if (!mb.started && mb.isActiveAndEnabled)
				{
					mb.started = true;
					Invoke(mb, "Start", null);
				}
			}
			return live;
		}

		// The device pauses or resumes the application.
		public static void Pause(bool paused)
		{
			foreach (var mb in behaviours.ToArray())
			{
				if (mb.isActiveAndEnabled) Invoke(mb, "OnApplicationPause", paused);
			}
		}

		// The application quits.
		public static void Quit()
		{
			foreach (var mb in behaviours.ToArray())
			{
				if (mb.isActiveAndEnabled) Invoke(mb, "OnApplicationQuit", null);
			}
		}

		public static void Reset()
		{
			foreach (var go in Roots.ToArray()) go.DestroyTree();
			Roots.Clear();
			behaviours.Clear();
			delayed.Clear();
			Coroutines.Clear();
			Time.Reset();
		}
	}
}
