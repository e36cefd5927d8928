// Stand-in for the game engine (UnityEngine): Rect, Bounds and RaycastHit, small and real.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		/// <summary>
		/// Only the four fields are kept here; the engine's Rect also has xMin, center, Contains
		/// and more.
		/// </summary>
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate(Vector3 point)
		{
			var lo = min;
			var hi = max;
			lo = new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z));
			hi = new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z));
			center = (lo + hi) * 0.5f;
			size = hi - lo;
		}
	}

	// Where a ray hit a collider.
	public struct RaycastHit
	{
		public Vector3 point;
	}
}
