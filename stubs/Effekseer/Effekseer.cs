// Stand-in for the Effekseer effect renderer. The scripts import its namespace and use nothing
// from it; this is its emitter component, which plays nothing.
namespace Effekseer
{
	public class EffekseerEmitter : UnityEngine.MonoBehaviour { }
}
