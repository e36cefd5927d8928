/*
 * Scene shown after a gasha draw that lists the obtained cards and, when the related gasha can
 * still be drawn, offers its buttons to draw again. Init builds card icons and buttons from the
 * GashaGetCardListSceneContext given to SetContext, which must run first because every method
 * reads mContext. A button tap compares the owned amount with the cost and shows either a shortage
 * dialog or a confirmation whose confirm action switches to GashaMovieScene. The back button
 * returns to GashaScene, and Dispose restores the common header and footer and releases the
 * context's loaded assets.
 */
using Gasha;
using System.Collections;
using System.Linq;
using UniLinq;
using UniRx;
using UnityEngine;
using Card = Data.Player.Card;

public class GashaGetCardListScene : MonoBehaviour, IScene, IScene<GashaGetCardListSceneContext>
{
    /// <summary>
    /// Scrolling is enabled only when the card count exceeds this, e.g. 21 cards turn on the scroll
    /// view and bar while 20 do not.
    /// </summary>
    const int SCROLL_CARD_NUM = 20;
    public UIGrid ListView;
    public PlayerCardIcon CardPrefab;
    public Transform Stock;
    public UILabel StockLabel;
    public GashaButton GashaButtonPrefab;
    public UIGrid GashaButtonContainer;
    public MessageDialog MessageDialogPrefab;
    public Transform EventGashaUI;
    public UITexture EventGashaCostIcon;
    public UILabel EventGashaCostLabel;
    public GameObject Bg_line;
    public UIScrollView ScrollView;
    public GameObject ScrollBar;
    public UIButton BackButton;

    /// <summary>
    /// Placeholders: {0} cost name, {1} cost amount, {2} draw type text, {3} owned amount, {4} unit
    /// text; [ff0000]...[-] is NGUI colour markup.
    /// </summary>
    static readonly string DialogMessageFormat = "{0}を[ff0000]{1}[-]{4}消費して\n{2}招集をしますか？\n[ff0000]※キャラクターBOX所持上限を超えた場合、\n自動的にプレゼントボックスへ送られます。[-]\n所持{0} {3}{4}";

    GameObject IScene.gameObject { get { return base.gameObject; } }

    GashaGetCardListSceneContext mContext;

    public void SetContext(GashaGetCardListSceneContext context)
    {
        this.mContext = context;
    }

    public IEnumerator Init()
    {
        SoundManager.Play(SoundID.BGM_0002);

        foreach (var data in mContext.cards)
        {
            AddCardIcon(data);
        }

        ListView.Reposition();
        if (mContext.cards != null && SCROLL_CARD_NUM < mContext.cards.Count)
        {
            Bg_line.SetActive(true);
            ScrollView.enabled = true;
            ScrollBar.SetActive(true);
        }

        EventDelegate.Set(BackButton.onClick, () =>
        {
            SoundManager.Play(SoundID.SE_0002);
            OnTapScreen();
        });

        // Draw buttons, stock and event cost UI are hidden when no gasha matched, the tutorial
        // step is not finished, or the box is empty but resettable, e.g. BoxCount 0 with reset
        // enabled.
        if (mContext.gasha == null
			|| !TutorialController.IsFinished(TutorialFlag.EndComment)
            || (mContext.gasha.BoxCount == 0 && mContext.gasha.IsEnableBoxReset))
        {
            Stock.gameObject.SetActive(false);
            GashaButtonContainer.gameObject.SetActive(false);
            EventGashaUI.gameObject.SetActive(false);
        }
        else
        {
            // The ID is copied into a local per button so each click handler captures its own
            // value.
            mContext.gasha.Buttons.ForEach(execButton =>
            {
                string gashaID = execButton.GashaID;
                var gashaButtonObject = NGUITools.AddChild(GashaButtonContainer.gameObject, GashaButtonPrefab.gameObject);
                var gashaButton = gashaButtonObject.GetComponent<GashaButton>();
                gashaButton.name = string.Format("GashaButton_{0}", gashaID);
                gashaButton.SetData(mContext.assets, execButton);
                EventDelegate.Set(gashaButton.onClick, () =>
                {
                    OnTapGashaButton(gashaID);
                });
            });
            GashaButtonPrefab.gameObject.SetActive(false);

            GashaButtonContainer.Reposition();

            // Within this branch an empty box that cannot be reset (BoxCount 0, reset off) hides
            // the stock count; otherwise the remaining count is shown.
            if (mContext.gasha.BoxCount > 0 || mContext.gasha.IsEnableBoxReset)
            {
                Stock.gameObject.SetActive(true);
                StockLabel.text = string.Format("{0}", mContext.gasha.BoxCount);
            }
            else
            {
                Stock.gameObject.SetActive(false);
            }

            // イベントガシャメダル
            {
                // The event cost display uses the first button's cost icon and owned amount, so
                // the gasha needs at least one button here.
                Gasha.GashaButtonData execButtonData = mContext.gasha.Buttons[0];
                EventGashaCostIcon.mainTexture = mContext.assets.Get(execButtonData.GetCostIcon()) as Texture;
                EventGashaCostLabel.text = execButtonData.CostCredit.ToString();
            }
        }

        yield break;
    }

    void AddCardIcon(GashaGetCardListSceneContext.GetCardData data)
    {
        var iconObject = NGUITools.AddChild(ListView.gameObject, CardPrefab.gameObject);
        var icon = iconObject.GetComponent<PlayerCardIcon>();
        icon.Init(data.GetAsCard(), mContext.assets.Get(data.GetInfo().GetIconPath()) as Texture, (_, __) =>
        {
            // The NEW badge is shown only for new_flg 1, once the icon has finished initialising.
            if (data.rawData.new_flg == 1)
            {
                icon.NewIcon.gameObject.SetActive(true);
            }
        });
        NGUITools.AddWidgetCollider(icon.gameObject);
        icon.SetEvents(null, (card) =>
        {
            SoundManager.Play(SoundID.SE_0006);
            CharacterDetailScene.Open(card);
            // The detail scene may not exist right after Open, so this checks every frame until it
            // is found, then hides its voice and loupe controls once; frames after this scene
            // object is destroyed are ignored.
            Observable
                .EveryUpdate()
                .Where(_ => this != null)
                .Select(_ => FindObjectOfType<CharacterDetailScene>())
                .SkipWhile(x => x == null)
                .Take(1)
                .Subscribe(detail =>
                {
                    detail.Voice.gameObject.SetActive(false);
                    detail.Loupe.gameObject.SetActive(false);
                });
        });
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    public IEnumerator Dispose()
    {
        CommonUI.Instance.Header.gameObject.SetActive(true);
        CommonUI.Instance.Footer.gameObject.SetActive(true);
        mContext.assets.Dispose();
        yield break;
    }

    #region 画面下部「表示中の区分へ」のタッチイベント

    public void OnTapScreen()
    {
        GashaSceneContext context = new GashaSceneContext();
        // Without a matched gasha, the screen ID is passed as the gasha ID for GashaScene.
        if (mContext.gasha == null)
        {
            context.gashaID = mContext.screenId;
        }
        else
        {
            context.gashaID = mContext.gashaID;
        }
        SceneManager.ChangeScene("GashaScene", context);
    }

    #endregion 画面下部「表示中の区分へ」のタッチイベント

    #region ガシャボタンのタッチイベント

    // ガシャボタンのタッチイベント
    void OnTapGashaButton(string gashaID)
    {
        SoundManager.Play(SoundID.SE_0002);
        Gasha.GashaData gasha = mContext.gasha;
        Gasha.GashaButtonData execButtonData = gasha.Buttons.Find(x => x.GashaID == gashaID);

        // Owned below cost, e.g. 5 owned against a cost of 10, shows the shortage dialog instead
        // of the confirmation.
        if (execButtonData.CostCredit < execButtonData.CostValue)
        {
            ShowLackMessage(gashaID);
            return;
        }

        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        dialog.SetMessage(execButtonData.Title,
            string.Format(DialogMessageFormat, execButtonData.CostName, execButtonData.CostValue, execButtonData.GashaTypeText, execButtonData.CostCredit, execButtonData.CostUnitText));
        dialog.AddButton("キャンセル", dialog.Close, "red");
        // Only the confirm button leads to the draw; cancel just closes the dialog.
        dialog.AddButton("招集する", () => DrawGasha(gashaID), "bule");
    }

    void DrawGasha(string gashaID)
    {
        Gasha.GashaData gasha = mContext.gasha;
        GashaMovieSceneContext context = new GashaMovieSceneContext();
        // Draws started from this screen always pass defenseGasha false.
        context.defenseGasha = false;
        context.gashaID = gashaID;
        context.screenID = mContext.screenId;
        context.buttonData = gasha.Buttons.Find(x => x.GashaID == gashaID);
        SceneManager.ChangeScene("GashaMovieScene", context);
    }

    void ShowLackMessage(string gashaID)
    {
        Gasha.GashaData gasha = mContext.gasha;
        Gasha.GashaButtonData execButtonData = gasha.Buttons.Find(x => x.GashaID == gashaID);

        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        // Appends a shortage line to the same message, reusing {0} for the cost name.
        dialog.SetMessage(execButtonData.Title, string.Format(DialogMessageFormat + "\n\n[ff0000]{0}が足りません。[-]", execButtonData.CostName, execButtonData.CostValue, execButtonData.GashaTypeText, execButtonData.CostCredit, execButtonData.CostUnitText));
        dialog.AddButton("OK", dialog.Close, "bule");
    }

    #endregion ガシャボタンのタッチイベント
}
