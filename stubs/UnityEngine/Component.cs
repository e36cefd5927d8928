// Stand-in for the game engine (UnityEngine): Component, Behaviour and MonoBehaviour. The
// engine's messages (Awake, OnEnable, Start, Update, ...) are called by reflection, as the engine
// does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform { get { return owner.transform; } }

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set { if (owner != null) owner.name = value; else base.name = value; }
		}

		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		internal void DestroyComponent()
		{
			if (this is Transform)
			{
				// Destroying a Transform silently does nothing in this stub; Unity refuses it too,
				// but logs an error.
				return;
			}
			var mb = this as MonoBehaviour;
			if (mb != null)
			{
				if (owner.activeInHierarchy) mb.Sleep();
				mb.Destroyed();
			}
			owner.components.Remove(this);
			destroyed = true;
		}

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return owner.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { owner.GetComponentsInChildren(includeInactive, result); }
		public Component GetComponentInParent(Type type) { return owner.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return owner.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return owner.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { owner.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { owner.BroadcastMessage(methodName, value, options); }
		public bool CompareTag(string tag) { return owner.tag == tag; }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				var mb = this as MonoBehaviour;
				if (mb == null || owner == null || !owner.activeInHierarchy) return;
				if (value) mb.Wake();
				else mb.Sleep();
			}
		}

		public bool isActiveAndEnabled
		{
			get { return !destroyed && enabledValue && owner != null && owner.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enabledCalled;
		internal bool started;

		public bool useGUILayout = true;

		// Awake once, then OnEnable when enabled; called as the object becomes active.
		internal void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				StandIn.Player.Invoke(this, "Awake", null);
				if (destroyed || !owner.activeInHierarchy) return;
			}
			if (enabledValue && !enabledCalled)
			{
				enabledCalled = true;
				StandIn.Player.Invoke(this, "OnEnable", null);
			}
		}

		internal void Sleep()
		{
			// Sleep also runs for enabled = false, so disabling a behaviour stops its coroutines
			// here. Unity stops them only when the object is deactivated or destroyed.
			StandIn.Coroutines.StopAll(this);
			if (enabledCalled)
			{
				enabledCalled = false;
				StandIn.Player.Invoke(this, "OnDisable", null);
			}
		}

		internal void Destroyed()
		{
			StandIn.Coroutines.StopAll(this);
			if (awoken) StandIn.Player.Invoke(this, "OnDestroy", null);
			StandIn.Player.Unregister(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StandIn.Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = (IEnumerator)StandIn.Player.Invoke(this, methodName, value);
			return StandIn.Coroutines.Start(this, routine, methodName);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			StandIn.Coroutines.Stop(this, c => c.routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			StandIn.Coroutines.Stop(this, c => c == routine);
		}

		public void StopCoroutine(string methodName)
		{
			StandIn.Coroutines.Stop(this, c => c.methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			StandIn.Coroutines.StopAll(this);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
