using System.Collections;
using UnityEngine;

/// <summary>
/// A screen that SceneManager switches to. After the level is loaded it runs Init; before the
/// next level it runs Unload, then Dispose.
/// </summary>
public interface IScene
{
    IEnumerator Init();
    IEnumerator Unload();
    IEnumerator Dispose();
    GameObject gameObject { get; }
}

/// <summary>
/// A screen that takes a context: SceneManager calls SetContext before Init when the context
/// given to ChangeScene is a TContext.
/// </summary>
public interface IScene<TContext> : IScene
{
    void SetContext(TContext context);
}
