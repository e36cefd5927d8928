// Stand-in for the game engine (UnityEngine): the base of every engine object. Destroyed objects
// compare equal to null, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		// Art of a blank bundle that an untyped load gets (see AssetBundle.LoadAllAssets): what the
		// code instantiates of it is the bundle's blank prefab.
		internal bool blankArt;
		string mName;

		public virtual string name
		{
			get { return mName; }
			set { mName = value; }
		}

		public int GetInstanceID()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) && IsNull(b)) return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			var other = o as Object;
			if (o != null && other == null) return false;
			return this == other;
		}

		public override int GetHashCode()
		{
			return GetInstanceID();
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f)
			{
				StandIn.Player.Delay(t, () => Destroy(obj));
				return;
			}
			// With no delay the object is destroyed right away here, where Unity waits until the
			// end of the current frame.
			var go = obj as GameObject;
			if (go != null)
			{
				go.DestroyTree();
				return;
			}
			var c = obj as Component;
			if (c != null)
			{
				c.DestroyComponent();
				return;
			}
			obj.destroyed = true;
		}

		public static void DestroyImmediate(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (var go in StandIn.Player.Roots.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.GetComponentsInChildren(type, false))
				{
					var b = c as Behaviour;
					if (b == null || b.enabled) list.Add(c);
				}
				if (type.IsAssignableFrom(typeof(GameObject))) list.Add(go);
			}
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var copy = Instantiate(original);
			var t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			var go = original as GameObject;
			var c = original as Component;
			if (original.blankArt) return Instantiate(StandIn.Assets.BlankPrefab(original.name));
			// A plain object comes back as a new default instance with only its name copied,
			// whereas Unity copies its data as well.
			if (go == null && c == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType());
				copy.name = original.name;
				return copy;
			}
			var source = go ?? c.gameObject;
			var clone = source.CloneTree(null);
			clone.name = source.name + "(Clone)";
			StandIn.Player.AddRoot(clone);
			clone.AwakeTree();
			if (go != null) return clone;
			return clone.GetComponent(c.GetType());
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
		public RequireComponent(Type type, Type type2) { }
	}
}
