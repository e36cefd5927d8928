/*
 * Lists the reference atlases whose replacements AtlasController swaps, loading the list from
 * Resources the first time it is read.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class AtlasInfo : ScriptableObject {
	[SerializeField] UIAtlas[] refAtlases;

	public static IEnumerable<UIAtlas> RefAtlases {
		get {
			if(instance == null) {
				// Loaded lazily from the Resources asset "AtlasInfo" and cached in the static
				// instance.
				instance = Resources.Load("AtlasInfo") as AtlasInfo;
			}

			// Null entries in the serialized array are skipped.
			return instance.refAtlases.Where(x => x != null);
		}
	}

	static AtlasInfo instance;

	/// <summary>
	/// Runs synchronously and emits a single Unit after every replacement is cleared.
	/// </summary>
	public static IObservable<Unit> InitAtlases() {
		foreach(var atlas in RefAtlases) {
			atlas.replacement = null;
		}
		return Observable.Return(Unit.Default);
	}
}
