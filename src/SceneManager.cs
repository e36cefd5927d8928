/*
 * Runs scene changes one at a time and sends their errors to a common recovery path. ChangeScene
 * wraps ChangeSceneRoutine in a processor. If no processor is running, the new one starts at once;
 * otherwise it becomes the single pending processor and replaces any earlier pending one. A
 * running processor holds the UI lock and the static currentChangingProcessor. When its coroutine
 * ends or fails, the Finally step releases both and starts whatever is pending. Failures are
 * swallowed after ErrorHandler shows a dialog or redirects to a maintenance scene, and ResetGame
 * goes through an empty level back to the title scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UniLinq;
using UniRx;

/// <summary>
/// シーン切り替え時の切り替え中待ち
/// </summary>
public static partial class SceneManager
{
    /// <summary>
    /// One queued or running scene change; it stores a coroutine factory rather than a coroutine,
    /// so nothing runs until Start subscribes.
    /// </summary>
    private class ChangeSceneProcessor
    {
        private System.Func<IEnumerator> coroutine;
        /// <summary>
        /// Subscription to the running coroutine; it is null until Start and is cleared by Cancel,
        /// so a second Cancel does nothing.
        /// </summary>
        private System.IDisposable cancelToken;

        public ChangeSceneProcessor(System.Func<IEnumerator> coroutine)
        {
            this.coroutine = coroutine;
        }

        public void Start()
        {
            // Taken before the coroutine starts and released only in Finally, so input stays
            // blocked for the whole change, including the error path.
            var lockToken = CommonUI.UILock();
            currentChangingProcessor = this;

            // FromCoroutine calls the factory on Subscribe, so each Start builds a fresh
            // ChangeSceneRoutine; CatchIgnore passes the exception to ErrorHandler and then ends
            // the sequence without rethrowing it.
            cancelToken = Observable.FromCoroutine(coroutine)
                .CatchIgnore((System.Exception ex) => {
                    ErrorHandler(ex);
                })
                .Finally(() => {
                    lockToken.Dispose();
                    currentChangingProcessor = null;
                    // 処理中に切り替えが入ってたら切り替え後のシーン開始
                    if (pendingChangingProcessor != null)
                    {
                        // The pending slot is cleared before Start; otherwise
                        // ChengeSceneCheckPoint, run during the new change, would still see it
                        // pending and cancel it.
                        var nextSceneChanging = pendingChangingProcessor;
                        pendingChangingProcessor = null;
                        nextSceneChanging.Start();
                    }
                })
            .Subscribe();

        }

        /// <summary>
        /// Disposes the subscription, which stops the coroutine; does nothing when Start has not
        /// run or Cancel already ran.
        /// </summary>
        public void Cancel()
        {
            if (cancelToken == null)
            {
                return;
            }

            cancelToken.Dispose();
            cancelToken = null;
        }
    }

    /// <summary>
    /// シーン変更イベント.
    /// </summary>
    public static IObservable<string> ChangeSceneEventDispatcher
    {
        get { return mChangeSceneEventDispatcher; }
    }

    /// <summary>
    /// ChangeSceneRoutine publishes the next scene's name here once its level is loaded, before
    /// its Init.
    /// </summary>
    private static readonly Subject<string> mChangeSceneEventDispatcher = new Subject<string>();

    /// <summary>
    /// The processor whose coroutine is running, set in Start and cleared in Finally; while it is
    /// non-null, a new ChangeScene is queued instead of started.
    /// </summary>
    private static ChangeSceneProcessor currentChangingProcessor;
    /// <summary>
    /// Holds at most one waiting change, and a later ChangeScene overwrites it. For example, with A
    /// running, requesting B and then C drops B, and C starts when A finishes.
    /// </summary>
    private static ChangeSceneProcessor pendingChangingProcessor;

    /// <summary>
    /// Polls the async load once per frame and finishes on the frame isDone turns true, so callers
    /// can yield on it or turn it into an observable.
    /// </summary>
    public static IEnumerator LoadLevel(string levelName)
    {
        var op = Application.LoadLevelAsync(levelName);

        while (!op.isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Same polling as LoadLevel, but the new level is added to the loaded ones instead of
    /// replacing them.
    /// </summary>
    public static IEnumerator LoadLevelAdditive(string levelName)
    {
        var op = Application.LoadLevelAdditiveAsync(levelName);
        while (!op.isDone) yield return null;
    }

    /// <summary>
    /// 切り替え
    /// </summary>
    public static void ChangeScene(string nextScene)
    {
        // Passes no context with showLongLoading false; the type argument is the interface itself,
        // so null is accepted.
        ChangeScene<ISceneContext>(nextScene, null);
    }

    public static void ChangeScene<TContext>(string nextScene, TContext context, bool showLongLoading = false)
        where TContext : ISceneContext
    {
        var processor = new ChangeSceneProcessor(() => ChangeSceneRoutine<TContext>(nextScene, context, showLongLoading));

        // The queued request starts later, from the current processor's Finally step.
        if (currentChangingProcessor != null)
        {
            Debug.Log(string.Format("ChangeScene({0}) is pending.", nextScene));
            pendingChangingProcessor = processor;
        }
        else
        {
            processor.Start();
        }
    }

    /// <summary>
    /// 保留中のシーンチェンジが存在すればキャンセルする。
    /// </summary>
    private static void ChengeSceneCheckPoint()
    {
        // Stops the change now running rather than the pending one, and expects
        // currentChangingProcessor to be set, as it is while a change's coroutine runs.
        if (pendingChangingProcessor != null)
        {
            currentChangingProcessor.Cancel();
        }
    }

    private static System.Collections.Generic.IEnumerable<IScene> GetScenes()
    {
        // Collects every active MonoBehaviour in the loaded scenes that implements IScene; ToArray
        // takes a snapshot, so later scene changes do not alter the result.
        return UnityEngine.GameObject.FindObjectsOfType<MonoBehaviour>().OfType<IScene>().ToArray();
    }

    /// <summary>
    /// Shared black overlay, created on the first fade and kept afterward, so its alpha carries
    /// over from one fade to the next.
    /// </summary>
    static UIWidget TransitionFadeCover = null;
    private static IObservable<Unit> FadeScreen(float from, float to, int frame = 6)
    {
        if (TransitionFadeCover == null)
        {
            TransitionFadeCover = CommonUI.Instance.Overlay.AddChild(CommonUI.Instance.BlackCoverPrefab.gameObject, true).GetComponent<UIWidget>();
            var color = Color.black;
            color.a = from;
            TransitionFadeCover.color = color;
        }
        else
        {
            // After the first fade the from argument is ignored, and the fade starts from the
            // cover's current alpha, so a fade following another continues without a jump.
            from = TransitionFadeCover.color.a;
        }

        return Observable.EveryUpdate()
            .Take(frame)
            .Select(f =>
            {
                // EveryUpdate counts frames from zero. With frame 6 and from 0 to 1, the alpha
                // goes 1/6, 2/6 up to 6/6, ending exactly at to on the last frame.
                var r = (f + 1) / (float)frame;

                {
                    var color = Color.black;
                    color.a = Mathf.Lerp(from, to, r);
                    TransitionFadeCover.color = color;
                }
                // Each step yields Unit, and Last emits only once, after the final frame, so
                // subscribers learn when the fade is complete.
                return Unit.Default;
            })
            .Last()
            ;
    }

    /// <summary>
    /// Checks run in order and the first match wins: a date change, then a server status other than
    /// Open, then a server version update, then a generic dialog showing the error code.
    /// </summary>
    public static void ErrorHandler(System.Exception error)
    {
        Debug.Log("SceneManager.ErrorHandler: " + error.GetType() + "(" + error.Message + ")\n" + error.ToString() + "\n----\n" + error.StackTrace);

        if (error is CrossDateLineException)
        {
            CommonUI.OpenErrorDialog("日付が変わりました", "OK", () => { ResetGame(); });
            return;
        }

        // Maintenance leads to a scene instead of a dialog, with overlay children hidden first.
        // When the error came from a running change, CatchIgnore calls this before Finally, so
        // this ChangeScene is queued and starts when that change ends.
        if (error is WebAPI.WebAPIException && ((WebAPI.WebAPIException)error).GameStatus != WebAPI.ServerStatus.Open)
        {
            foreach (var child in CommonUI.Instance.Overlay.Children)
            {
                child.SetActive(false);
            }
            SceneManager.ChangeScene("MaintenanceScene");
            return;
        }

        if (error is WebAPI.WebAPIException && ((WebAPI.WebAPIException)error).ServerVersionUpdate)
        {
            CommonUI.OpenErrorDialog("更新データがあります。\nタイトル画面へ戻ります。", "OK", () => { ResetGame(); });
            return;
        }

        // エラー処理
        string errorMessage = "エラーが発生しました";
        // Code 90004 gets its own message; any other server code, or a WWW status code cast to
        // uint, is shown in the generic message.
        if (error is WebAPI.WebAPIException)
        {
            switch (((WebAPI.WebAPIException)error).ErrorCode)
            {
                case 90004:
                    {
                        errorMessage = "セッションがタイムアウトしました。";
                        break;
                    }
                default:
                    {
                        errorMessage = string.Format("エラーが発生しました\ncode={0}", ((WebAPI.WebAPIException)error).ErrorCode);
                        break;
                    }
            }
        }
        else if (error is WWWErrorException)
        {
            errorMessage = string.Format("エラーが発生しました\ncode={0}", (uint)((WWWErrorException)error).StatusCode);
        }

        // Every path that reaches here shows a title-return button whose callback resets the game.
        CommonUI.OpenErrorDialog(errorMessage, "タイトルに戻る", () => { ResetGame(); });
    }

    /// <summary>
    /// Hides overlay children and loads the empty level in place of the current scene, then
    /// requests the title scene through ChangeScene, so that request queues if a change is still
    /// running.
    /// </summary>
    private static void ResetGame()
    {
        foreach (var child in CommonUI.Instance.Overlay.Children)
        {
            child.SetActive(false);
        }

        LoadLevel("EmptyScene").ToObservable().Subscribe(_ =>
        {
            ChangeScene("TitleScene");
        });
    }
}
