// Stand-in for the game engine (UnityEngine): GameObject, a named node holding components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroy;
		// A prefab held by a scene's field: it lives outside the scene, so it never wakes.
		internal bool asset;
		// Made by scene filling at this depth (-1: made by the code): see Scenes.Materialize.
		internal int blankDepth = -1;
		bool mActiveSelf = true;

		public int layer;
		/// <summary>
		/// tag is a plain field that accepts any string, where Unity throws UnityException when a
		/// tag that is not defined is set.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (var t in components) AddComponent(t);
		}

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			if (inScene) StandIn.Player.AddRoot(this);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeSelf { get { return mActiveSelf; } }

		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !mActiveSelf) return false;
				var p = transform.parent;
				if (p == null) return !asset;
				return p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			bool was = activeInHierarchy;
			mActiveSelf = value;
			bool now = activeInHierarchy;
			if (!was && now) AwakeTree();
			else if (was && !now) DisableTree();
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (var t in transform.children.ToArray()) t.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		// Awake, then OnEnable, for every behaviour of the active part of this tree, parents first.
		internal void AwakeTree()
		{
			if (!activeInHierarchy) return;
			foreach (var c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) mb.Wake();
			}
			foreach (var t in transform.children.ToArray())
			{
				if (t.gameObject.mActiveSelf) t.gameObject.AwakeTree();
			}
		}

		internal void DisableTree()
		{
			foreach (var t in transform.children.ToArray())
			{
				if (t.gameObject.mActiveSelf) t.gameObject.DisableTree();
			}
			foreach (var c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null) mb.Sleep();
			}
		}

		// Set while the tree is destroyed: an OnDestroy that destroys its own object again does
		// nothing, as the engine's deferred Destroy does.
		bool destroying;

		internal void DestroyTree()
		{
			if (destroyed || destroying) return;
			destroying = true;
			if (activeInHierarchy) DisableTree();
			foreach (var t in transform.children.ToArray()) t.gameObject.DestroyTree();
			foreach (var c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb != null) mb.Destroyed();
				c.destroyed = true;
			}
			var parent = transform.parent;
			if (parent != null) parent.children.Remove(transform);
			StandIn.Player.RemoveRoot(this);
			destroyed = true;
		}

		internal GameObject CloneTree(Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			var clone = CloneNode(parent, map);
			foreach (var pair in map)
			{
				var c = pair.Value as Component;
				if (c != null && !(c is Transform)) StandIn.Scenes.CopyFields(pair.Key, c, map);
			}
			return clone;
		}

		GameObject CloneNode(Transform parent, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(name, false) { layer = layer, tag = tag, mActiveSelf = mActiveSelf, blankDepth = blankDepth };
			map[this] = clone;
			var t = clone.transform;
			t.localPosition = transform.localPosition;
			t.localRotation = transform.localRotation;
			t.localScale = transform.localScale;
			map[transform] = t;
			if (parent != null)
			{
				t.parentTransform = parent;
				parent.children.Add(t);
			}
			foreach (var c in components.Skip(1))
			{
				var copy = (Component)Activator.CreateInstance(c.GetType());
				copy.gameObject = clone;
				copy.name = c.name;
				var b = c as Behaviour;
				if (b != null) ((Behaviour)copy).enabledValue = b.enabledValue;
				clone.components.Add(copy);
				map[c] = copy;
				StandIn.Player.Register(copy as MonoBehaviour);
			}
			foreach (var child in transform.children.ToArray()) child.gameObject.CloneNode(t, map);
			return clone;
		}

		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType);
			c.gameObject = this;
			components.Add(c);
			var mb = c as MonoBehaviour;
			StandIn.Player.Register(mb);
			if (mb != null && activeInHierarchy) mb.Wake();
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return StandIn.Scenes.Materialize(this, type);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T[] GetComponents<T>()
		{
			return GetComponents(typeof(T)).Cast<T>().ToArray();
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault() ?? StandIn.Scenes.Materialize(this, type);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !mActiveSelf) return;
			list.AddRange(GetComponents(type));
			foreach (var t in transform.children.ToArray()) t.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			result.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		/// <summary>
		/// includeInactive is ignored, so inactive parents are searched too. In Unity, false skips
		/// components on inactive objects.
		/// </summary>
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var list = new List<T>();
			for (var t = transform; t != null; t = t.parent)
			{
				list.AddRange(t.gameObject.GetComponents<T>());
			}
			return list.ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		/// <summary>
		/// options is never read here. In Unity, RequireReceiver logs an error when no component
		/// has the method.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (var c in components.OfType<MonoBehaviour>().ToArray())
			{
				StandIn.Player.Invoke(c, methodName, value);
			}
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			SendMessage(methodName, value, options);
			foreach (var t in transform.children.ToArray()) t.gameObject.BroadcastMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public static GameObject Find(string name)
		{
			foreach (var root in StandIn.Player.Roots.ToArray())
			{
				if (root.name == name && root.activeInHierarchy) return root;
				var t = root.transform.FindDeep(name);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		/// <summary>
		/// A tag that no object carries gives an empty array here, while Unity throws
		/// UnityException for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return StandIn.Player.Roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).Where(g => g.tag == tag).ToArray();
		}
	}
}
