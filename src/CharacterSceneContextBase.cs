/*
 * Base scene context that loads assets and caches them by path. PreLoad loads the subclass's
 * required paths plus the icon of every owned card, skipping paths already held. InheritAssetsFrom
 * must come before PreLoad to reuse the previous context's assets. Get reads the cache, and
 * Dispose empties it.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Player;
using UnityEngine;

public abstract class CharacterSceneContextBase : ISceneContext {
    protected CharacterSceneContextBase() {
    }

	/// <summary>
	/// 読み込みの必要なパスのリストを取得します。サブクラスで上書きしてください。
	/// </summary>
	protected virtual string[] RequireAssets {
		get { return null; }
	}

	/// <summary>
	/// Copies the previous map and then drops the paths that the previous context itself required.
	/// Only the remaining entries, such as card icons, carry over.
	/// </summary>
	public void InheritAssetsFrom(CharacterSceneContextBase prev) {
		if( prev == null ) return;
		if( prev.assets != null ) {
			assets = new Dictionary<string, Object>(prev.assets);
		}
		if( prev.RequireAssets != null ) {
			foreach( var path in prev.RequireAssets ) {
				assets.Remove(path);
			}
		}
	}

	public IEnumerator PreLoad() {
		// assets starts empty, unless InheritAssetsFrom has copied the previous scene's map.
		var list = new HashSet<string>(RequireAssets ?? new string[0]);
		foreach( var card in PlayerData.Card.Values ) {
			list.Add(card.GetInfo().GetIconPath());
		}
		using( var loader = new AssetLoader() ) {
			foreach( var path in list ) {
				// Paths already cached, whether inherited or loaded before, are not loaded again.
				if( assets.ContainsKey(path) ) continue;
				loader.Add(path, asset => assets[path] = asset.asset);
			}
			// The loader is disposed only after all of its callbacks have filled the map.
			yield return loader.While();
		}
	}

	Dictionary<string, Object> assets = new Dictionary<string, Object>();
	public Object Get(string path) {
        // The indexer throws KeyNotFoundException for a path that was never loaded.
        return assets[path];
    }

    public void Dispose() {
		assets.Clear();
        assets = null;
    }
}
