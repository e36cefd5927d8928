/*
 * Plays the boot opening. One frame after Awake it starts the fade-in and a timed routine: the key
 * visual shows for 1.5 seconds, is hidden, and the title is requested 5 seconds later. Update
 * changes to the title scene once, when both BootInited and CallTitle are true.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

public class StartupNoteScene : MonoBehaviour
{
    #region Serialize field

    public bool BootInited;
    public bool CallTitle;

    public UITweener Fadein;
    public Transform Keyvisual;

    #endregion Serialize field

    #region Private field

    Coroutine mUpdateRoutine;

    /// <summary>
    /// Stops ChangeScene from being called again on later frames while both flags stay true.
    /// </summary>
    bool calledTitle;

    #endregion Private field

    #region Unity callback

    void Awake()
    {
        Observable.Return(UniRx.Unit.Default)
            .DelayFrame(1)
            .Subscribe(_ =>
            {
                this.mUpdateRoutine = this.StartCoroutine(this.UpdateRoutine());
                this.Fadein.enabled = true;
            });
    }

    #endregion Unity callback

    #region ADM method

    public void OnTapScreen()
    {
        // Taps are ignored while the key visual shows; after that, a tap stops the timer and
        // requests the title at once.
        if (this.Keyvisual.gameObject.activeSelf)
        {
            return;
        }
        StopCoroutine(this.mUpdateRoutine);
        this.CallTitle = true;
    }

    IEnumerator UpdateRoutine()
    {
        // キービジュアル表示1.5秒
        yield return new WaitForSeconds(1.5f);

        // キービジュアルを消して残りのオープニング動画を表示
        this.Keyvisual.gameObject.SetActive(false);

        // キービジュアル後の演出時間
        yield return new WaitForSeconds(5f);

        // タイトル画面に遷移
        this.CallTitle = true;
    }

    #endregion ADM method

    #region Unity callback

    void Update()
    {
        if (this.BootInited && this.CallTitle && !this.calledTitle)
        {
            this.calledTitle = true;

            SceneManager.ChangeScene("TitleScene");
        }
    }

    #endregion Unity callback
}
