// Stand-in for the game engine (UnityEngine): the sub-namespaces that scripts import without using
// anything from them, each with one plain type of the real library so that the namespace exists.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
	}
}

namespace UnityEngine.EventSystems
{
	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
}
