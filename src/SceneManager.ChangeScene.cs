using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UniLinq;
using UniRx;

/// <summary>
/// シーン切り替え処理
/// </summary>
public static partial class SceneManager
{
    /// <summary>
    /// Scenes already unloaded and disposed whose level is still loaded.
    /// </summary>
    private static readonly List<IScene> disposedScenes = new List<IScene>();

    /// <summary>
    /// One scene change, run by ChangeSceneProcessor under its UI lock: loading indicator, fade
    /// out, Unload and Dispose of the current scenes, the context's PreLoad, the level load, the
    /// change event, SetContext and Init of the new scene, fade in. An error anywhere ends the
    /// change and reaches ErrorHandler through the processor.
    /// </summary>
    private static IEnumerator ChangeSceneRoutine<TContext>(string nextScene, TContext context, bool showLongLoading)
        where TContext : ISceneContext
    {
        return Run(ChangeSceneSteps(nextScene, context, showLongLoading));
    }

    private static IEnumerator ChangeSceneSteps<TContext>(string nextScene, TContext context, bool showLongLoading)
        where TContext : ISceneContext
    {
        Debug.Log(string.Format("ChangeScene({0})", nextScene));

        var indicator = CommonUI.ShowLoadingIndicator(showLongLoading);
        try
        {
            // ResetGame hides every overlay child, the fade cover included, so it is shown again
            // before each fade.
            if (TransitionFadeCover != null)
            {
                TransitionFadeCover.gameObject.SetActive(true);
            }
            yield return FadeScreen(0, 1).StartAsCoroutine();

            // 現在のシーンの破棄
            // A change cancelled after this point leaves its disposed scenes loaded; the change
            // that follows it does not dispose them again.
            var loadedScenes = GetScenes().ToArray();
            var currentScenes = loadedScenes.Where(x => !disposedScenes.Contains(x)).ToArray();
            foreach (var scene in currentScenes)
            {
                yield return scene.Unload();
            }
            foreach (var scene in currentScenes)
            {
                yield return scene.Dispose();
            }
            disposedScenes.AddRange(currentScenes);

            // ChangeScene(string) passes a null context.
            if (context != null)
            {
                yield return context.PreLoad();
            }

            // A PreLoad that called ChangeScene itself (to go elsewhere first) has left a pending
            // change: this one stops here, and the pending one starts when it has ended.
            if (pendingChangingProcessor != null)
            {
                indicator.Dispose();
                ChengeSceneCheckPoint();
                yield break;
            }

            yield return LoadLevel(nextScene);
            disposedScenes.Clear();
            // Those who wait for a scene (the tutorials) find it loaded; its Init comes after.
            mChangeSceneEventDispatcher.OnNext(nextScene);

            // The new scene is the one that was not there before the load.
            var next = GetScenes().FirstOrDefault(x => !loadedScenes.Contains(x));
            if (next != null)
            {
                var withContext = next as IScene<TContext>;
                if (withContext != null)
                {
                    withContext.SetContext(context);
                }

                // The real atlases of the sprites in the new scene are loaded before it starts.
                yield return AtlasController.SetupAtlases(next.gameObject.transform.root).StartAsCoroutine();

                yield return next.Init();
            }
            else
            {
                Debug.LogWarning(string.Format("ChangeScene({0}): the level has no IScene.", nextScene));
            }

            yield return FadeScreen(1, 0).StartAsCoroutine();
            // The cover stays out of the way of taps while no change runs.
            TransitionFadeCover.gameObject.SetActive(false);
        }
        finally
        {
            indicator.Dispose();
        }
    }

    /// <summary>
    /// Runs a routine together with the routines it yields (the scenes' Init, the context's
    /// PreLoad, ...), so an exception in any of them ends the whole change and reaches the
    /// processor; other yielded values (null, WaitForSeconds, AsyncOperation, Coroutine) go on to
    /// the engine. When it ends, early or not, the routines still open are disposed, which runs
    /// their finally blocks.
    /// </summary>
    private static IEnumerator Run(IEnumerator routine)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        try
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                var nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    stack.Push(nested);
                    continue;
                }
                yield return top.Current;
            }
        }
        finally
        {
            while (stack.Count > 0)
            {
                var disposable = stack.Pop() as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
