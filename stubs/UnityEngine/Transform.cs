// Stand-in for the game engine (UnityEngine): Transform, the parent/child tree of objects.
// Positions add up along the parents; rotation and scale do not move children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			var world = position;
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else StandIn.Player.RemoveRoot(gameObject);
			parentTransform = p;
			if (p != null) p.children.Add(this);
			else StandIn.Player.AddRoot(gameObject);
			if (worldPositionStays) position = world;
			bool now = gameObject.activeInHierarchy;
			if (!was && now) gameObject.AwakeTree();
			else if (was && !now) gameObject.DisableTree();
		}

		public Vector3 position
		{
			// Unlike Unity, the parents' rotation and scale are ignored: the world position is the
			// plain sum of local positions up the tree.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		/// <summary>
		/// World and local rotation are the same here, as are lossyScale and localScale; Unity
		/// composes both with the parents.
		/// </summary>
		public Quaternion rotation
		{
			get { return localRotation; }
			set { localRotation = value; }
		}

		public Vector3 eulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return localScale; }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public int GetSiblingIndex()
		{
			return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null) return;
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void DetachChildren()
		{
			foreach (var c in children.ToArray()) c.SetParent(null);
		}

		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.parentTransform)
			{
				if (t == p) return true;
			}
			return false;
		}

		// A path of child names separated by '/'.
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part) ?? StandIn.Scenes.MaterializeChild(t, part);
				if (t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		internal Transform FindDeep(string name)
		{
			foreach (var c in children)
			{
				if (!c.gameObject.activeSelf) continue;
				if (c.name == name) return c;
				var found = c.FindDeep(name);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// Points only shift by the world position and directions come back unchanged, whereas
		/// Unity also applies rotation and scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + p; }

		public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }

		public Vector3 TransformDirection(Vector3 d) { return d; }

		public Matrix4x4 worldToLocalMatrix
		{
			get { return Matrix4x4.TRS(-position, Quaternion.identity, Vector3.one); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { return Matrix4x4.TRS(position, Quaternion.identity, Vector3.one); }
		}

		public void Translate(Vector3 v) { localPosition += v; }

		public void Translate(float x, float y, float z) { localPosition += new Vector3(x, y, z); }

		public void Rotate(Vector3 euler) { localRotation = Quaternion.Euler(localRotation.eulerAngles + euler); }

		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		/// <summary>
		/// Does nothing here, unlike Unity, which turns the transform toward the target.
		/// </summary>
		public void LookAt(Transform target) { }

		public void LookAt(Vector3 target) { }

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}
}
