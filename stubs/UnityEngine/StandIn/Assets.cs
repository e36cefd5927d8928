// Stand-in for the game engine (UnityEngine): how the asset stand-ins are made. An asset is a blank
// object of the asked type named after its path; a prefab is a GameObject outside the scene; a text
// asset is read from StandIn.Player.ResourcesDirectory.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class Assets
	{
		static readonly string[] textExtensions = { ".txt", ".bytes", ".xml", ".json" };

		internal static Object Blank(Type type, string path)
		{
			var name = Path.GetFileName(path);
			if (type == typeof(Object)) type = FindScriptableObject(name) ?? type;
			if (type == typeof(GameObject)) return Prefab(name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				var go = Prefab(name);
				if (type == typeof(Transform)) return go.transform;
				var c = (Component)Activator.CreateInstance(type);
				c.gameObject = go;
				go.components.Add(c);
				Player.Register(c as MonoBehaviour);
				return c;
			}
			var o = (Object)Activator.CreateInstance(type);
			o.name = name;
			// A data asset's serialized fields hold empty values, as a scene's do.
			if (o is ScriptableObject) Scenes.Fill(o, 1);
			return o;
		}

		static GameObject Prefab(string name)
		{
			return new GameObject(name, false) { asset = true };
		}

		// A prefab of a blank bundle, standing for the prefab file: it gets the components and
		// children that the code asks it for.
		internal static GameObject BlankPrefab(string name)
		{
			return new GameObject(name, false) { asset = true, blankDepth = 0 };
		}

		// An untyped load of a data asset: the ScriptableObject class named like the file.
		static Type FindScriptableObject(string name)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				var type = types.FirstOrDefault(t => t.Name == name && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract);
				if (type != null) return type;
			}
			return null;
		}

		// Resources.Load: text assets come from files, everything else is blank.
		internal static Object Load(string path, Type type)
		{
			if (type != typeof(TextAsset)) return Blank(type, path);
			if (Player.ResourcesDirectory == null) return null;
			foreach (var ext in textExtensions)
			{
				var file = Path.Combine(Player.ResourcesDirectory, path + ext);
				if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}
	}
}
