// Stand-in for the game engine (UnityEngine): scenes. Scene files are not written: loading the
// scene NAME makes a root object NAME holding the behaviour class of that name (or the class
// registered for it), and fills, as a scene file would, each null field that the engine
// serializes: a Component or GameObject gets a new child object, a field whose name says
// "Prefab" gets an object outside the scene, strings, arrays and lists get empty values, and a
// serializable class gets an object filled the same way (its objects are children of the
// component that holds it, or of the first prefab it names). Filling goes a few levels deep,
// level by level. A field of the scene's class refers to the root's behaviour, and a field of
// another class of the game to the object of that class that the scene holds already (see Held).
// Such an object, and the root, gets the components and the named children that the code asks it
// for, as the scene file would have given it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	public static class Scenes
	{
		const int MaxDepth = 4;

		// Scene names whose root class is named otherwise.
		public static readonly Dictionary<string, Type> Registered = new Dictionary<string, Type>();

		// Called after a scene is built and filled, before its objects wake.
		public static event Action<string, GameObject> Built;

		// Called when a filled object (a blank prefab's too) gets a component the code asks for,
		// after filling, before it wakes.
		public static event Action<Component> Materialized;

		static readonly List<GameObject> sceneRoots = new List<GameObject>();

		// The last scene loaded alone.
		public static string Current = "";

		// The scenes whose root still stands.
		public static IEnumerable<string> Alive
		{
			get { return sceneRoots.Where(r => r).Select(r => r.name).ToArray(); }
		}

		static Type FindType(string name)
		{
			Type type;
			if (Registered.TryGetValue(name, out type)) return type;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				type = types.FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
				if (type != null) return type;
			}
			return null;
		}

		public static GameObject Load(string name, bool additive)
		{
			if (!additive)
			{
				foreach (var go in Player.Roots.ToArray())
				{
					if (!go.dontDestroy) go.DestroyTree();
				}
				Current = name;
			}
			// The root is what the scene file holds, as the objects that filling makes are.
			var root = new GameObject(name, false) { blankDepth = 0 };
			sceneRoots.RemoveAll(r => !r);
			sceneRoots.Add(root);
			var type = FindType(name);
			if (type != null)
			{
				var c = (Component)Activator.CreateInstance(type);
				c.gameObject = root;
				root.components.Add(c);
				Player.Register(c as MonoBehaviour);
				Fill(c, 1);
			}
			if (Built != null) Built(name, root);
			Player.AddRoot(root);
			root.AwakeTree();
			return root;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
				}
			}
		}

		static readonly Queue<Action> pending = new Queue<Action>();
		static bool filling;

		// Fills the object's fields, then those of the objects made for them, level by level: a part
		// that several fields refer to is made where the one nearest the root refers to it.
		internal static void Fill(object owner, int depth, Component host = null)
		{
			pending.Enqueue(() => FillFields(owner, depth, host));
			if (filling) return;
			filling = true;
			try
			{
				while (pending.Count > 0) pending.Dequeue()();
			}
			finally
			{
				pending.Clear();
				filling = false;
			}
		}

		// host: the component that holds a serializable class's object, whose objects are its children;
		// a serializable class that names a prefab (a dialog and its parts) holds parts of its first one.
		static void FillFields(object owner, int depth, Component host)
		{
			var component = owner as Component ?? host;
			var fields = SerializedFields(owner.GetType()).OrderBy(f => IsPrefab(f) ? 0 : 1).ToList();
			var counts = fields.GroupBy(f => f.FieldType).ToDictionary(g => g.Key, g => g.Count());
			foreach (var f in fields)
			{
				// A library's own references (an atlas, a font) point at assets, not scene objects.
				if (f.GetValue(owner) != null || (f.DeclaringType.Assembly == typeof(Scenes).Assembly && !f.FieldType.IsArray && f.FieldType != typeof(string))) continue;
				var value = (object)Held(f, owner, component, counts[f.FieldType] == 1) ?? Make(f.FieldType, f.Name, component, depth);
				if (value != null) f.SetValue(owner, value);
				if (!(owner is Component) && IsPrefab(f) && value != null && component == host)
				{
					component = value is GameObject ? ((GameObject)value).transform : (Component)value;
				}
			}
		}

		static bool IsPrefab(FieldInfo f)
		{
			return f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType));
		}

		static object Make(Type type, string name, Component owner, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (depth > MaxDepth || owner == null) return null;
			bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
			{
				var go = new GameObject(name, false) { blankDepth = depth };
				if (prefab) go.asset = true;
				else
				{
					go.transform.parentTransform = owner.transform;
					owner.transform.children.Add(go.transform);
				}
				if (type == typeof(GameObject)) return go;
				if (type == typeof(Transform)) return go.transform;
				var c = (Component)Activator.CreateInstance(type);
				c.gameObject = go;
				go.components.Add(c);
				Player.Register(c as MonoBehaviour);
				Fill(c, depth + 1);
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				var so = ScriptableObject.CreateInstance(type);
				so.name = name;
				return so;
			}
			if (!type.IsAbstract && !type.IsInterface && type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var o = Activator.CreateInstance(type);
				Fill(o, depth + 1, owner);
				return o;
			}
			return null;
		}

		// A scene file's references to one of its parts point at that part: a field of the scene's
		// class refers to the root's behaviour, and the one field of another class of the game (in
		// its owner) refers to the object of that class that the scene holds already, unless another
		// object of the owner's class holds that one in the same field: then each has its own.
		static Component Held(FieldInfo f, object holder, Component owner, bool single)
		{
			var type = f.FieldType;
			if (owner == null || IsPrefab(f) || !typeof(MonoBehaviour).IsAssignableFrom(type) || type.Assembly == typeof(Scenes).Assembly) return null;
			var root = owner.transform.root.gameObject;
			if (!sceneRoots.Contains(root)) return null;
			var held = root.components.FirstOrDefault(c => c.GetType() == type);
			if (held != null || !single) return held;
			var others = root.GetComponentsInChildren(holder.GetType(), true).Where(c => c != holder).Select(c => f.GetValue(c)).ToList();
			return root.GetComponentsInChildren(type, true).FirstOrDefault(c => c.GetType() == type && !others.Contains(c));
		}

		// A new child of owner holding a T, filled as the scene file's objects are. The host adds with
		// it what a scene file holds in a number the code does not tell (the members of a list).
		public static T AddFilledChild<T>(Component owner, string name) where T : Component
		{
			return (T)Make(typeof(T), name, owner, Math.Max(owner.gameObject.blankDepth, 0) + 1);
		}

		// An object made by filling stands for what the scene or prefab file would hold: a component
		// that the code asks it for and that it lacks is made then, filled as the scene would be. The
		// web view plug-in's object is not: the code adds it itself when it finds none.
		internal static Component Materialize(GameObject go, Type type)
		{
			if (go.blankDepth < 0 || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || type == typeof(Transform) || type == typeof(WebViewObject)) return null;
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = go;
			go.components.Add(c);
			Fill(c, go.blankDepth + 1);
			if (Materialized != null) Materialized(c);
			var mb = c as MonoBehaviour;
			Player.Register(mb);
			if (mb != null && go.activeInHierarchy) mb.Wake();
			return c;
		}

		// Such an object also has the children that the code looks up by name (Transform.Find), as
		// the scene or prefab file would have given it.
		internal static Transform MaterializeChild(Transform parent, string name)
		{
			if (parent.gameObject.blankDepth < 0) return null;
			var go = new GameObject(name, false) { blankDepth = parent.gameObject.blankDepth + 1 };
			go.transform.parentTransform = parent;
			parent.children.Add(go.transform);
			return go.transform;
		}

		// Instantiate: the copy's serialized fields take the original's values, references into the
		// copied tree pointing at the copies.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, Map(f.GetValue(from), map));
			}
		}

		static object Map(object v, Dictionary<Object, Object> map)
		{
			var o = v as Object;
			Object mapped;
			if (o != null) return map.TryGetValue(o, out mapped) ? mapped : o;
			var array = v as Array;
			if (array != null)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), map), i);
				return copy;
			}
			if (v != null && !(v is string) && v.GetType().IsClass && v.GetType().IsSerializable && !(v is Delegate) && !(v is IList) && v.GetType().GetConstructor(Type.EmptyTypes) != null)
			{
				var copy = Activator.CreateInstance(v.GetType());
				foreach (var f in SerializedFields(v.GetType())) f.SetValue(copy, Map(f.GetValue(v), map));
				return copy;
			}
			var list = v as IList;
			if (list != null && v.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in list) copy.Add(Map(x, map));
				return copy;
			}
			return v;
		}
	}
}
