using System;

public static class ExceptionExtension
{
    /// <summary>
    /// 共通エラー処理。
    /// Ends the running scene load with the error: PreLoad runs inside SceneManager's scene change,
    /// which stops there and hands the error to SceneManager.ErrorHandler once (the error dialog
    /// and the way back to the title).
    /// </summary>
    public static void CommonError(this Exception error)
    {
        throw error;
    }
}
