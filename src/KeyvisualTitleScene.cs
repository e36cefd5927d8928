/*
 * Shows the key visual as a tap target with the shared header and footer hidden. A tap goes to the
 * my-page scene once the prologue tutorial is finished; otherwise it goes to a talk scene chained
 * to the quest scene. Dispose shows the header and footer again.
 */
using System.Collections;
using UnityEngine;

/// <summary> [AT] キービジュアル, start画面シーン </summary>
public class KeyvisualTitleScene : MonoBehaviour, IScene
{
    #region Serialize field

    public UIWidget Keyvisual;

    #endregion Serialize field

    #region IScene Method

    public IEnumerator Init()
    {
        CommonUI.Instance.Header.gameObject.SetActive(false);
        CommonUI.Instance.Footer.gameObject.SetActive(false);
        // NGUI only sends taps to the trigger added below if the widget has a collider.
        NGUITools.AddWidgetCollider(Keyvisual.gameObject);

        UIEventTrigger trigger = Keyvisual.gameObject.AddComponent<UIEventTrigger>();
        var onClick = new EventDelegate.Callback(delegate()
        {
            if (TutorialController.IsFinished(TutorialFlag.Prologue))
            {
                SceneManager.ChangeScene<MypageSceneContext>("MypageScene",
                    new MypageSceneContext(), false);
            }
            else
            {
                var context = new TalkSceneContext();
                // The talk scene is given the quest scene as its next scene, so an unfinished
                // player sees the talk and then the quest.
                context.SetNextScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), true);
                SceneManager.ChangeScene<TalkSceneContext>("TalkScene", context, false);
            }
        });
        EventDelegate.Set(trigger.onClick, onClick);

        yield break;
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    public IEnumerator Dispose()
    {
        // Undoes the hiding done in Init, because the other scenes expect the header and footer to
        // be visible.
        CommonUI.Instance.Header.gameObject.SetActive(true);
        CommonUI.Instance.Footer.gameObject.SetActive(true);

        yield break;
    }

    GameObject IScene.gameObject { get { return gameObject; } }

    #endregion IScene Method
}
