/*
 * Offers the two start choices. Starting over creates a user, initializes master data, fetches
 * player data and moves to the initial download scene. Continuing opens the data transfer code
 * input scene. Init hides the shared header and footer and binds the buttons, and Dispose shows
 * the bars again. The new-game steps run as a coroutine turned into an observable, so an exception
 * thrown inside it reaches SceneManager.ErrorHandler.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using static WebAPI.Gen.GetMypageInfo;

/// <summary> [AT] タイトル、最初から・続きからシーン </summary>
public class NewGameScene : MonoBehaviour, IScene
{
    #region Serialize field

    public UIButton NewGameButton;
    public UIButton ContinueButton;

    #endregion Serialize field

    #region IScene Method

    public IEnumerator Init()
    {
        CommonUI.Instance.Header.gameObject.SetActive(false);
        CommonUI.Instance.Footer.gameObject.SetActive(false);

        EventDelegate.Set(NewGameButton.onClick, OnTapNewGame);
        EventDelegate.Set(ContinueButton.onClick, OnTapContinue);

        yield break;
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    public IEnumerator Dispose()
    {
        CommonUI.Instance.Header.gameObject.SetActive(true);
        CommonUI.Instance.Footer.gameObject.SetActive(true);

        yield break;
    }

    GameObject IScene.gameObject { get { return gameObject; } }

    #endregion IScene Method

    #region Button action

    /// <summary>
    /// 新規ユーザーを作成し、シーンを遷移する
    /// </summary>
    private void OnTapNewGame()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);

        // The success callback is empty because the routine changes scene itself; only failures
        // need handling here.
        NewGameRoutine()
            .ToObservable()
            .Subscribe(
                _ =>
                {
                },
                ex => SceneManager.ErrorHandler(ex));
    }

    private IEnumerator NewGameRoutine()
    {
        // The indicator is disposed when this block exits, whether by success or by a throw, so it
        // is gone before the scene change at the end.
        using (CommonUI.ShowLoadingIndicator(false))
        {
            // ユーザー新規作成
            var createUser = PlayerDataManager.CreateUser().ToLazyTask();
            yield return createUser.Start();
            // Rethrowing ends the routine before any later step runs and sends the error to the
            // error callback in OnTapNewGame.
            if (createUser.Exception != null)
            {
                throw createUser.Exception;
            }
            // Called only after user creation has succeeded.
            NotificationManager.SetPlayerGroupTag();

            // ゲームのMasterData初期化
            var masterDataInitTask = MasterDataManager.Init().ToLazyTask();
            yield return masterDataInitTask.Start();
            if (masterDataInitTask.Exception != null)
            {
                throw masterDataInitTask.Exception;
            }

            // GetInfo
            var getInfoTask =
                PlayerDataManager.GetInfo(
                    new PlayerDataManager.InfoKey[]
                    {
                        PlayerDataManager.InfoKey.Player,
                        PlayerDataManager.InfoKey.Card,
                        PlayerDataManager.InfoKey.Party,
                        PlayerDataManager.InfoKey.Item,
                    })
                    .Select(_ => Unit.Default)
                    .Concat(PlayerDataManager.GetDefenseSchedule())
                    .Concat(PlayerDataManager.GetPvpParty())
                    .Concat(CardSpecialForce.Init())
                    .ToLazyTask();
            // The four info keys are fetched first and mapped to Unit so that the defense
            // schedule, PvP party and special force steps can be chained with Concat, each
            // starting only after the previous one completes.
            yield return getInfoTask.Start();
            if (getInfoTask.Exception != null)
            {
                throw getInfoTask.Exception;
            }
        }

        // データ取得シーンへ遷移
        var context = new InitialDownloadSceneContext();
        // Reached only when all three tasks succeeded.
        SceneManager.ChangeScene<InitialDownloadSceneContext>("InitialDownloadScene", context, false);
    }

    /// <summary>
    /// データ引き継ぎシーンへ遷移
    /// </summary>
    private void OnTapContinue()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);

        SceneManager.ChangeScene("DataTransferCodeInputScene");
    }

    #endregion Button action
}
