// Stand-in for the game engine (UnityEngine): art and effect assets and the components that draw
// them. Nothing is drawn; assets are blank placeholders and particle effects are finished at once.
namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture { }

	public class Material : Object { }

	public class Font : Object { }

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor;

		// Screen and world coordinates are the same here.
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public class ParticleSystem : Component
	{
		public float time { get { return 0f; } }
		public float duration { get { return 0f; } }
		public bool isPlaying { get { return false; } }
		public bool isStopped { get { return true; } }

		public void Play() { }
		public void Stop() { }
		public void Simulate(float t, bool withChildren, bool restart) { }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size;
	}

	public class Rigidbody : Component { }
}
