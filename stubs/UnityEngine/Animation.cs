// Stand-in for the game engine (UnityEngine): Animator and Animation, which play nothing. Every state
// has played through at once; the Animator's current state is the last one asked for (SetTrigger or
// Play), and parameters keep their values. The events that the game's clips hold (Animator.ClipEvents,
// which the host fills as the prefab and controller files would) are sent to the animator's object; a
// state's length is 0 unless the host gives its clip one (Animator.ClipLengths).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string stateName;

		public float normalizedTime { get { return 1f; } }
		public float length { get { float l; return Animator.ClipLengths.TryGetValue(stateName ?? "", out l) ? l : 0f; } }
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
			SendEvents(next, 0f);
		}

		public void ResetTrigger(string name) { }

		public void Play(string stateName) { state = stateName; SendEvents(stateName, 0f); }

		public void Play(string stateName, int layer) { Play(stateName); }

		public void SetBool(string name, bool value) { parameters[name] = value; }

		public void SetInteger(string name, int value) { parameters[name] = value; }

		// A float above 0 plays the looping state of its name (a scroll, say) until it is 0 again.
		public void SetFloat(string name, float value)
		{
			var playing = GetFloat(name) > 0f;
			parameters[name] = value;
			if (value > 0f && !playing) SendEvents(name, 0f);
		}

		/// <summary>
		/// An event of a clip: Message(Parameter) is sent to the object of an animator that Of holds
		/// true for, At seconds after the state of the clip is entered; a looping state (a float
		/// parameter's) sends its events again every Loop seconds while the float stays above 0.
		/// </summary>
		public class ClipEvent
		{
			public Func<Animator, bool> Of;
			public string State;
			public float At;
			public float Loop;
			public string Message;
			public string Parameter;
		}

		public static readonly List<ClipEvent> ClipEvents = new List<ClipEvent>();

		// The lengths in seconds of the states whose clips the host gives one (others last no time).
		public static readonly Dictionary<string, float> ClipLengths = new Dictionary<string, float>();

		void SendEvents(string stateName, float start)
		{
			foreach (var e in ClipEvents.ToArray())
			{
				if (e.State != stateName || !e.Of(this)) continue;
				var clip = e;
				StandIn.Player.Delay(start + clip.At, () =>
				{
					if (destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
					if (clip.Loop > 0f && !(GetFloat(stateName) > 0f)) return;
					gameObject.SendMessage(clip.Message, clip.Parameter, SendMessageOptions.DontRequireReceiver);
				});
			}
			var loop = ClipEvents.Where(e => e.State == stateName && e.Loop > 0f && e.Of(this)).Select(e => e.Loop).FirstOrDefault();
			if (loop > 0f)
			{
				StandIn.Player.Delay(start + loop, () =>
				{
					if (!destroyed && GetFloat(stateName) > 0f) SendEvents(stateName, 0f);
				});
			}
		}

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
