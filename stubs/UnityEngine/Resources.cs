// Stand-in for the game engine (UnityEngine): Resources, asset bundles and the bundle cache. Loads
// finish at once with blank assets (see StandIn.Assets); a downloaded bundle's main asset is a
// TextAsset of its bytes, and so is the one asset of a bundle made from bytes.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return StandIn.Assets.Load(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest { asset = StandIn.Assets.Load(path, type), isDone = true };
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			return (T)StandIn.Assets.Blank(typeof(T), path);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true };
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this(new byte[0]) { }

		internal TextAsset(byte[] data)
		{
			this.data = data;
		}

		public byte[] bytes { get { return data; } }

		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public class AssetBundle : Object
	{
		readonly byte[] data;

		internal AssetBundle(byte[] data)
		{
			this.data = data;
		}

		public Object mainAsset { get { return new TextAsset(data ?? new byte[0]) { name = "main" }; } }

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)StandIn.Assets.Blank(typeof(T), name);
		}

		// A bundle's bytes are its one asset, a text asset; a blank bundle (no bytes) is blank art: a
		// sound, a prefab that has what the code asks it for, and a texture (an untyped load's, whose
		// instance is the blank prefab's, as the code asks for an object of a prefab). The texture is
		// listed first and last, as an untyped load's callback takes the first match and its cache
		// keeps the last. A blank prefab bundle's bytes are the text "blank prefab": it holds the
		// prefab alone.
		public Object[] LoadAllAssets()
		{
			var texture = new Texture2D { name = name, blankArt = true };
			if (data == null || data.Length == 0) return new Object[] { texture, StandIn.Assets.Blank(typeof(AudioClip), name), StandIn.Assets.BlankPrefab(name), texture };
			if (Encoding.UTF8.GetString(data) == "blank prefab") return new Object[] { StandIn.Assets.BlankPrefab(name) };
			return new Object[] { new TextAsset(data) { name = name } };
		}

		public void Unload(bool unloadAllLoadedObjects) { }

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			return new AssetBundleCreateRequest { assetBundle = new AssetBundle(binary), isDone = true };
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	// The bundle cache: which (url, version) pairs WWW.LoadFromCacheOrDownload has fetched.
	public static class Caching
	{
		static readonly HashSet<string> cached = new HashSet<string>();

		internal static void Add(string url, int version)
		{
			lock (cached) cached.Add(version + " " + url);
		}

		public static bool IsVersionCached(string url, int version)
		{
			lock (cached) return cached.Contains(version + " " + url);
		}

		public static bool CleanCache()
		{
			lock (cached) cached.Clear();
			return true;
		}
	}
}
