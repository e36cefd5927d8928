// Stand-in for the game engine (UnityEngine): Animator and Animation, which play nothing. Every state
// has played through at once; the Animator's current state is the last one asked for (SetTrigger or
// Play), and parameters keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string stateName;

		public float normalizedTime { get { return 1f; } }
		public float length { get { return 0f; } }
		public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
		public int fullPathHash { get { return Animator.StringToHash("Base Layer." + stateName); } }

		public bool IsName(string name)
		{
			return name == (stateName ?? "") || name == "Base Layer." + stateName;
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		string state = "";

		public float speed = 1f;
		public AnimatorUpdateMode updateMode;
		public RuntimeAnimatorController runtimeAnimatorController;

		public static int StringToHash(string name)
		{
			// A stable hash of the name (FNV-1a), as the engine's is stable.
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}

		// The controller's transitions, as its asset holds them (empty: none): "STATE" to the state
		// that follows once STATE has played through, "STATE/TRIGGER" to the state that the trigger
		// leads to, and "STATE/TRIGGER/BOOL" to the one it leads to while that bool is set.
		public readonly Dictionary<string, string> transitions = new Dictionary<string, string>();

		// A state is seen playing once, and has played through by the next look.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var info = new AnimatorStateInfo { stateName = state };
			string next;
			if (transitions.TryGetValue(state, out next)) state = next;
			return info;
		}

		// A trigger is taken at once: the state it leads to (else the state named after it) has
		// played through.
		public void SetTrigger(string name)
		{
			string next = null;
			foreach (var p in parameters)
			{
				if (p.Value is bool && (bool)p.Value && transitions.TryGetValue(state + "/" + name + "/" + p.Key, out next)) break;
			}
			if (next == null && !transitions.TryGetValue(state + "/" + name, out next)) next = name;
			state = next;
		}

		public void ResetTrigger(string name) { }

		public void Play(string stateName) { state = stateName; }

		public void Play(string stateName, int layer) { state = stateName; }

		public void SetBool(string name, bool value) { parameters[name] = value; }

		public void SetInteger(string name, int value) { parameters[name] = value; }

		public void SetFloat(string name, float value) { parameters[name] = value; }

		public bool GetBool(string name) { return Get<bool>(name); }

		public int GetInteger(string name) { return Get<int>(name); }

		public float GetFloat(string name) { return Get<float>(name); }

		T Get<T>(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T);
		}
	}

	// The legacy animation component: playing finishes at once.
	public class Animation : Behaviour
	{
		public bool Play() { return true; }

		public void Stop() { }
	}
}
