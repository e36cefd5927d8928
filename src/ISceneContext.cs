using System.Collections;

/// <summary>
/// Data handed to the next scene. SceneManager runs PreLoad after the current scenes are
/// disposed and before the next scene is loaded, so the scene finds its data ready in Init.
/// </summary>
public interface ISceneContext
{
    IEnumerator PreLoad();
}
