/*
 * Handles a button that spends gold on an area and then reloads the quest scene. Awake keeps the
 * label's starting text as a format template, and Init puts the cost into it. A click opens either
 * a yes/no confirm or a shortage notice. Confirming runs a coroutine that calls ExchangeGold,
 * waits for the result, stores the new gold total and changes scene.
 */
using UnityEngine;
using WebAPI;
using WebAPI.Gen;


public class QuestRequestButton : MonoBehaviour
{
    [SerializeField]
    private GameObject MessageDialogPrefab;

    [SerializeField]
    private QuestStageList StageList;

    [SerializeField]
    private string ConfirmCaption;
    [SerializeField]
    [Multiline]
    private string ConfirmMessage;

    [SerializeField]
    private string ShortageCaption;
    [Multiline]
    [SerializeField]
    private string ShortageMessage;

    [SerializeField]
    private string YesName;
    [SerializeField]
    private string NoName;

    [SerializeField]
    private UILabel Explain;

    private int mCost;
    private string mInitExplainText;

    /// <summary>
    /// Formats from the template saved in Awake, so a later Init with a new cost still has its
    /// placeholder.
    /// </summary>
    public void Init(int cost)
    {
        mCost = cost;
        Explain.text = string.Format(mInitExplainText, mCost);
    }

    private void Awake()
    {
        mInitExplainText = Explain.text;
    }

    private void OnClick()
	{
        SoundManager.Play(SoundID.SE_0002, false, 2);

        // Having exactly the cost is enough. The No button and the shortage OK button close with
        // no action.
        if (PlayerData.Status.Gold >= mCost)
        {
            var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
            var message = string.Format(ConfirmMessage, mCost);
            dialog.SetMessage(ConfirmCaption, message);
            dialog.AddButton(NoName, null, "red");
            dialog.AddButton(YesName, OnYes, "bule");
        }
        else
        {
            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
            dialog.SetMessage(ShortageCaption, ShortageMessage);
            dialog.AddButton("OK", null, "bule");
        }
	}

    private void OnYes()
    {
       StartCoroutine(Gold());
    }

    private System.Collections.IEnumerator Gold()
    {
        // The loading indicator stays up until the using block ends, and this includes a thrown
        // error, because the iterator's finally runs as the exception leaves.
        using (CommonUI.ShowLoadingIndicator())
        {
            var api = new ExchangeGold(1, mCost, StageList.info.areaData.AreaID);
            api.Call();

            // Checks once per frame until the request completes.
            while (!api.isDone)
            {
                yield return null;
            }

            if (api.error != null)
            {
                // Rethrown, which stops the coroutine before the gold update or the scene change.
                throw api.error;
            }

            var response = api.result;

            PlayerData.Status.Gold = response.total_gold;
            SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext());
        }
    }
}
