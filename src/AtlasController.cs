/*
 * Finds the UIAtlas assets a UI hierarchy uses and links each one to a loaded replacement atlas.
 * GetAtlasList walks a Transform tree and collects the atlases its sprites use. SetupAtlases then
 * loads prefabs only for atlases that are listed in AtlasInfo.RefAtlases and have no replacement
 * yet, and assigns each prefab's UIAtlas as the replacement. CleanAtlases clears the replacement
 * on every referenced atlas except those in the given set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class AtlasController {
	/// <summary>
	/// Walks depth-first and includes root itself; a leaf yields only itself, and any other node
	/// yields itself followed by all its descendants.
	/// </summary>
	public static HashSet<UIAtlas> GetAtlasList(Transform root) {
		Func<Transform, IEnumerable<Transform>> getChildren = null;
		getChildren = (trans) => {
			if(trans.childCount == 0) {
				return new Transform[]{ trans };
			}
			else {
				return new Transform[]{ trans }.Concat(trans.Cast<Transform>().SelectMany(getChildren));
			}
		};

		var atlases = getChildren(root).Select(x => {
			var sprite = x.GetComponent<UISprite>();
			if(sprite == null) {
				return null;
			}

			return sprite.atlas;
		})
		.Where(x => x != null);

		// The set removes duplicates, so an atlas shared by many sprites appears once.
		return new HashSet<UIAtlas>(atlases);
	}

	/// <summary>
	/// Each listed atlas that is not in except loses its replacement, including atlases never
	/// passed to SetupAtlases.
	/// </summary>
	public static void CleanAtlases(IEnumerable<UIAtlas> except) {
		foreach(var atlas in AtlasInfo.RefAtlases) {
			if(except.Contains(atlas)) {
				continue;
			}

			atlas.replacement = null;
		}
	}

	public static IObservable<Unit> SetupAtlases(IEnumerable<UIAtlas> atlases) {
		// 参照があり 一度も実体が置き換えられていないものが対象
		var manifest = atlases.Where(x => AtlasInfo.RefAtlases.Contains(x) && x.replacement == null)
		.ToList();

		// Nothing needs loading, so the result emits one Unit at once and no loader is created.
		if(!manifest.Any()) {
			return Observable.Return(Unit.Default);
		}

		// The folder and the file share the atlas name, so an atlas named "Common" maps to
		// "Atlas/Common/Common".
		Func<UIAtlas, string> getPath = x => {
			return string.Format("Atlas/{0}/{0}", x.name);
		};

		// Defer postpones creating and starting the loader until subscription, and each
		// subscription gets its own loader, which Finally disposes.
		return Observable.Defer(()=>{
			var assets = new AssetLoader();
			assets.ShowLoadingProgress = false;

			assets.Add<GameObject>(manifest.Select(getPath).ToArray());
			assets.Load();

			return assets.ToObservable()
			.Do(_ => {
				foreach(var atlas in manifest) {
					var path = getPath(atlas);
					var obj = assets.Get<GameObject>(path) as GameObject;

					// The return leaves the whole loop, so atlases after a missing prefab or
					// component keep a null replacement.
					if(obj == null) {
						Debug.LogWarning(path + " object is null.");
						return;
					}
					
					var asset = obj.GetComponent<UIAtlas>();
					if(asset == null) {
						Debug.LogWarning(path + "'s UIAtlas is null.");
						return;
					}

					atlas.replacement = asset;
				}
			})
			.Finally(assets.Dispose);
		});
	}

	public static IObservable<Unit> SetupAtlases(Transform target) {
		return SetupAtlases(GetAtlasList(target))
		.CatchIgnore((System.Exception ex) =>{
			SceneManager.ErrorHandler(ex);
		});
	}
}
