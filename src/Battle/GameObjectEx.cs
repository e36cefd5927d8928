/*
 * Static helpers for finding, creating and toggling GameObjects in a hierarchy. Lookups by name
 * return null instead of throwing when nothing matches, and the component variants build on
 * FindChild and FindSibling. Scene-wide searches use FindObjectOfType.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UniLinq;
using UnityEngine;

namespace Battle
{
	public static class GameObjectEx
	{
		//アクションデリゲート
		public delegate void GameObjectActionDelegate(GameObject obj);
		
		//オブジェクトのみ取得
		public static GameObject FindChild(GameObject obj, string name)
		{
			// Transform.Find searches direct children only, though name may be a slash-separated
			// path.
			Transform child = obj.transform.Find (name);
			if (child != null) {
				return child.gameObject;
			}
			return null;
		}
		
		//オブジェクトのみ再帰探索
		public static GameObject FindChildRecursively(this GameObject obj, string name)
		{
			// Depth-first: the first match in this order is returned, so a deep match inside an
			// earlier child wins over a direct match in a later sibling.
			foreach (Transform child in obj.transform) {
				if(child.gameObject.name == name){
					return child.gameObject;
				}else{
					GameObject c = FindChildRecursively(child.gameObject,name);
					
					if(c != null){
						return c;
					}
				}
			}
			
			return null;
		}
		
		//子オブジェクトの中から目的のゲームオブジェクトをIndexつきで取得
		public static Dictionary<int, GameObject> GetChildList(GameObject obj, string pattern)
		{
			Dictionary<int, GameObject>	objs = new Dictionary<int, GameObject>();
			Regex regex = new Regex(pattern);
			foreach( Transform child in obj.transform )
			{
				Match result = regex.Match( child.name );
				// A zero-length match is treated as no match.
				if( 0 < result.Length )
				{
					// Group 1 must capture an integer. For example, pattern Slot(\d+) maps child
					// Slot3 to key 3, and a later child with the same number replaces the earlier
					// one.
					objs[ int.Parse( result.Groups[1].Value ) ] = child.gameObject;
				}
			}
			return objs;
		}
		
		//同名同階層オブジェクト
		public static GameObject FindSibling(GameObject obj, string name)
		{
			// A root object has no siblings here, so null is returned.
			Transform parent = obj.transform.parent;
			if (parent == null)
				return null;
			
			Transform child = parent.transform.Find (name);
			if (child != null) {
				return child.gameObject;
			}
			return null;
		}
		
		//コンポーネント指定取得
		public static T FindChildComponent<T>(GameObject obj, string name) where T : Component
		{
			GameObject child = FindChild (obj, name);
			if (child != null) {
				return child.GetComponent<T>();
			}
			return null;
		}
		
		public static T FindSiblingComponent<T>(GameObject obj, string name) where T : Component
		{
			GameObject child = FindSibling (obj, name);
			if (child != null) {
				return child.GetComponent<T>();
			}
			return null;
		}
		
		//GameObjectの複製と追加
		public static GameObject InstantiateAndAppend(GameObject parent, GameObject prefab)
		{
			GameObject child = UnityEngine.Object.Instantiate (prefab) as GameObject;
			// Assigning transform.parent keeps the new instance's world position.
			child.transform.parent = parent.transform;
			return child;
		}
		
		//直下の子や子の子まで表示状態を切り替える
		public static void SetVisibleRecursively(GameObject root, bool state)
		{
			// Every object in the subtree must have a Renderer, since its enabled flag is set
			// without a null check.
			root.GetComponent<Renderer>().enabled = state;
			
			foreach(Transform child in root.transform)
			{
				SetVisibleRecursively(child.gameObject, state);
			}
		}
		
		//直下の子の表示のアクティブ状態を切り替える
		public static void SetActiveForChildren(GameObject root, bool state)
		{
			foreach(Transform child in root.transform)
			{
				child.gameObject.SetActive(state);
			}
		}
		
		
		//子や子の子オブジェクトに処理を行う
		public static void ForEachChildIn(GameObject obj, GameObjectActionDelegate del ,bool recursive)
		{
			if(recursive)
			{
				// GetComponentsInChildren includes obj itself and inactive descendants, so the
				// recursive form also visits the root; the other form visits direct children only.
				Transform[] transforms = obj.GetComponentsInChildren<Transform>(true);
				foreach(Transform child in transforms)
				{
					del(child.gameObject);
				}
			}
			else
			{
				foreach(Transform child in obj.transform)
				{
					del(child.gameObject);
				}
			}
		}

		//ゲームオブジェクトにSetActiveをかける
		public static void SetActive(GameObject[] objs, bool state)
		{
			// Null entries are skipped.
			objs.Where(e => null != e).ToList().ForEach(o => { o.SetActive(state); });
		}
		
		/// <summary>
		/// コントローラを探す
		/// </summary>
		public static TResult FindController<TResult>() where TResult : MonoBehaviour
		{
			// Returns the first active object of the type found in the loaded scenes, or null.
			return UnityEngine.Object.FindObjectOfType<TResult>() as TResult;
		}

		/// <summary>
		/// 親オブジェクトを探す
		/// </summary>
		public static GameObject FindParentObject<TResult>() where TResult : MonoBehaviour
		{
			var component = UnityEngine.Object.FindObjectOfType<TResult>() as TResult;
			return component.gameObject;
		}
	}
}
