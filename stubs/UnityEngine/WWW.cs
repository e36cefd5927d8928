// Stand-in for the game engine (UnityEngine): WWW over real HTTP (System.Net).
using System;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public bool isDone { get; internal set; }
		public void Dispose() { }
	}
}
