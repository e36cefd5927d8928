// Stand-in for the game engine (UnityEngine): Random, real pseudo-random numbers.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static float value { get { return (float)random.NextDouble(); } }

		// Floats: min and max both included, as the engine's.
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }

		// Ints: max excluded; an empty range gives min.
		public static int Range(int min, int max) { return max > min ? random.Next(min, max) : min; }
	}
}
