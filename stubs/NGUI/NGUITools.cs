// Stand-in for NGUI: NGUITools (object tree helpers), NGUIMath (pivots, widget bounds), NGUIText
// (alignment, markup stripping) and RealTime, on the engine stand-in's object tree.
using System;
using System.Text;
using UnityEngine;

public static class NGUITools
{
	// A new empty child of parent, on parent's layer, at its origin.
	public static GameObject AddChild(this GameObject parent)
	{
		var go = new GameObject();
		if (parent != null)
		{
			var t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// A copy of prefab put under parent with the prefab's local position, rotation and scale, on
	// parent's layer.
	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			go.transform.SetParent(parent.transform, false);
			go.layer = parent.layer;
		}
		return go;
	}

	// A new child holding a T, named after the type as NGUI does ("UILabel" gives "Label").
	public static T AddChild<T>(this GameObject parent) where T : Component
	{
		var go = AddChild(parent);
		var name = typeof(T).Name;
		if (name.StartsWith("UI")) name = name.Substring(2);
		go.name = name;
		return go.AddComponent<T>();
	}

	// A new child widget drawn above the widgets already under go.
	public static T AddWidget<T>(this GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		var widget = AddChild<T>(go);
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth;
		return widget;
	}

	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		var comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	// The game calls this with a second argument that NGUI's version does not take; it is unused.
	public static T AddMissingComponent<T>(GameObject go, bool unused) where T : Component
	{
		return AddMissingComponent<T>(go);
	}

	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (var w in go.GetComponentsInChildren<UIWidget>())
		{
			depth = Math.Max(depth, w.depth);
		}
		return depth + 1;
	}

	// Gives go a box collider (touches are not raycast here, so its size does not matter).
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		var col = go.GetComponent<Collider>();
		if (col != null) return col as BoxCollider;
		return go.AddComponent<BoxCollider>();
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform) SetLayer(child.gameObject, layer);
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		foreach (Transform child in t)
		{
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (var t = go.transform; t != null; t = t.parent)
		{
			var comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	// A new UI root ("UI Root", with UIRoot and the returned UIPanel) and its camera child.
	public static UIPanel CreateUI(bool advanced3D, int layer)
	{
		var root = new GameObject("UI Root");
		root.layer = layer;
		root.AddComponent<UIRoot>();
		var panel = root.AddComponent<UIPanel>();
		var cam = AddChild(root);
		cam.name = "Camera";
		cam.layer = layer;
		cam.AddComponent<Camera>();
		cam.AddComponent<UICamera>();
		return panel;
	}
}

public static class NGUIMath
{
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		var v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans);
	}

	// The box around the active widgets under content, in relativeTo's space.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool found = false;
		var b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (var w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			var po = GetPivotOffset(w.pivot);
			var min = relativeTo.InverseTransformPoint(w.transform.position) - new Vector3(po.x * w.width, po.y * w.height, 0f);
			var max = min + new Vector3(w.width, w.height, 0f);
			if (!found)
			{
				b = new Bounds(min, Vector3.zero);
				found = true;
			}
			else
			{
				b.Encapsulate(min);
			}
			b.Encapsulate(max);
		}
		return b;
	}
}

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	// Removes NGUI's markup: [rrggbb], [rrggbbaa], [aa], [-], [b] [i] [u] [s] [c] [sub] [sup],
	// their closing tags, [url=...] and [/url].
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		var sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length;)
		{
			if (text[i] == '[')
			{
				int len = SymbolLength(text, i);
				if (len > 0)
				{
					i += len;
					continue;
				}
			}
			sb.Append(text[i]);
			i++;
		}
		return sb.ToString();
	}

	// The length of the markup symbol starting at index, or 0 if there is none.
	static int SymbolLength(string text, int index)
	{
		int length = text.Length;
		if (index + 2 < length && text[index + 2] == ']')
		{
			if (text[index + 1] == '-') return 3;
			switch (text.Substring(index, 3))
			{
				case "[b]":
				case "[i]":
				case "[u]":
				case "[s]":
				case "[c]":
					return 3;
			}
		}
		if (index + 3 < length && text[index + 3] == ']')
		{
			switch (text.Substring(index, 4))
			{
				case "[/b]":
				case "[/i]":
				case "[/u]":
				case "[/s]":
				case "[/c]":
					return 4;
			}
			if (IsHex(text, index + 1, 2)) return 4;
		}
		if (index + 4 < length && text[index + 4] == ']')
		{
			switch (text.Substring(index, 5))
			{
				case "[sub]":
				case "[sup]":
					return 5;
			}
		}
		if (index + 5 < length)
		{
			if (text[index + 5] == ']')
			{
				switch (text.Substring(index, 6))
				{
					case "[/sub]":
					case "[/sup]":
					case "[/url]":
						return 6;
				}
			}
			if (string.CompareOrdinal(text, index + 1, "url=", 0, 4) == 0)
			{
				int close = text.IndexOf(']', index + 4);
				return close < 0 ? length - index : close + 1 - index;
			}
		}
		if (index + 7 < length && text[index + 7] == ']' && IsHex(text, index + 1, 6)) return 8;
		if (index + 9 < length && text[index + 9] == ']' && IsHex(text, index + 1, 8)) return 10;
		return 0;
	}

	static bool IsHex(string text, int start, int count)
	{
		for (int i = start; i < start + count; i++)
		{
			char c = text[i];
			bool hex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
			if (!hex) return false;
		}
		return true;
	}
}

public class RealTime : MonoBehaviour
{
	// Seconds since start, not scaled by Time.timeScale.
	public static float time
	{
		get { return Time.realtimeSinceStartup; }
	}

	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}
