using System;

/// <summary>
/// シーン読み込み時の判定
/// </summary>
public static class SceneLoader
{
    /// <summary>
    /// Whether an error met while preloading a scene ends the load and goes to the error handling.
    /// A failed request leaves no result for the scene to show, so any error does.
    /// </summary>
    public static bool shouldTransitionToError(Exception error)
    {
        return error != null;
    }
}
