/*
 * Runs the quest-selection scene. Awake finds the child components and tells the three area scroll
 * wheels apart by GameObject name. Init plays the music, loads the saved selection into mSaveData
 * and binds return handling. Unload first finishes an active quest tutorial, then sends a changed
 * party to the server, then saves. SaveSelection reads mSaveData and the wheels, and it also runs
 * on application quit, so it needs Init to have run. SetContext stores the context, and Unload
 * compares its Party with the player's current main party.
 */
using Data.Player;
using UniLinq;
using UniRx;
using UnityEngine;

public class QuestScene : MonoBehaviour, IScene, IScene<QuestSceneContext>
{
    [SerializeField]
    QuestConfirm Confirm;
    [SerializeField]
    QuestEventButton EventButton;
    [SerializeField]
    QuestTutorialController QuestTutorialController;
    [SerializeField]
    UIButton ReturnButton;
    [SerializeField]
    QuestScrollView ScrollView;
    [SerializeField]
    public QuestStageList StageList;

    QuestScrollWheel StoryScrollWheel;
    QuestScrollWheel EventScrollWheel;
    QuestScrollWheel NagoyaScrollWheel;

    QuestSceneContext mContext;
    Quest.QuestSaveData mSaveData;

    public QuestSceneContext context { get { return mContext; } }
    public Quest.QuestSaveData SaveData { get { return mSaveData; } }

    GameObject IScene.gameObject { get { return base.gameObject; } }

    [System.Obsolete]
    void Awake()
    {
        Confirm = GetComponentInChildren<QuestConfirm>();
        // The path must match the hierarchy exactly, including the object name as spelled here; on
        // a mismatch Find returns null and GetComponent then throws.
        ReturnButton = transform.Find("UI Root/Camera/Quest/TitleFrame/ReturnButon").GetComponent<UIButton>();
        ScrollView = GetComponentInChildren<QuestScrollView>();
        StageList = GetComponentInChildren<QuestStageList>();

        // The wheels are matched only by GameObject name. A wheel whose name is not matched stays
        // null.
        var scrollWheels = GetComponentsInChildren<QuestScrollWheel>();
        StoryScrollWheel = scrollWheels.FirstOrDefault(x => x.name == "AreaSelectionStory");
        EventScrollWheel = scrollWheels.FirstOrDefault(x => x.name == "AreaSelectionEvent");
        NagoyaScrollWheel = scrollWheels.FirstOrDefault(x => x.name == "AreaSelectionNagoya");
    }

    public System.Collections.IEnumerator Init()
    {
        SoundManager.Play(SoundID.BGM_0002);
        mSaveData = Quest.QuestSaveData.Load();

        Confirm.OnInit();
        EventButton.OnInit();

        EventDelegate.Set(ReturnButton.onClick, OnTapReturn);
        // The hardware back key is bound only after the EndComment tutorial is finished, and it
        // only works while the on-screen return button is active. It stays bound (back closes the
        // stage list, then goes home); a scene change clears it.
        if (TutorialController.IsFinished(TutorialFlag.EndComment))
        {
            CommonUI.BackButton.AddCallback(() =>
            {
                if (ReturnButton.gameObject.activeSelf)
                {
                    OnTapReturn();
                }
            }, false);
        }
        yield break;
    }

    public System.Collections.IEnumerator Unload()
    {
        if (QuestTutorialController.GetIsActive() && QuestTutorialController.isInit)
        {
            // Waits until the finish flag of the active, initialised tutorial has been sent before
            // the party and selection work below runs.
            yield return TutorialController.SendFinishFlag(QuestTutorialController.tutorialFlag).ToLazyTask().Start();
        }

        var currentParty = PlayerStatusExtension.GetMainParty(PlayerData.Status);

        // The server is called only when the context carries a party, a current main party exists,
        // and the two differ.
        if (mContext.Party != null && currentParty != null && currentParty != mContext.Party)
        {
            var api = new WebAPI.Gen.SelectParty(mContext.Party.Id);
            api.Call();
            // Polls once per frame until the request is done. An error is rethrown, which stops
            // Unload before the local flags change and before SaveSelection runs.
            while (!api.isDone)
            {
                yield return null;
            }

            if (api.error != null)
                throw api.error;

            // Mirrors the server change locally: the old main party loses its select flag and the
            // context party gains it.
            currentParty.SelectFlag = 0;
            mContext.Party.SelectFlag = 1;
        }

        SaveSelection();
        yield break;
    }

    public System.Collections.IEnumerator Dispose()
    {
        QuestTutorialController.SetNextEvent();

        yield break;
    }

    public void SetContext(QuestSceneContext context)
    {
        mContext = context;
    }

    void OnApplicationQuit()
    {
        SaveSelection();
    }

    /// <summary>
    /// Saves one area id per category, taken from each wheel's active banner, or -1 when that
    /// banner has no area data. It also saves the event button's category, then persists
    /// everything. Example: a Story banner on area 12 and an empty Event banner save Story 12 and
    /// Event -1.
    /// </summary>
    void SaveSelection()
    {
        mSaveData.SetAreaID(Quest.MenuCategory.Story, StoryScrollWheel.areaBannerActive.AreaData == null ? -1 : StoryScrollWheel.areaBannerActive.AreaData.AreaID);
        mSaveData.SetAreaID(Quest.MenuCategory.Event, EventScrollWheel.areaBannerActive.AreaData == null ? -1 : EventScrollWheel.areaBannerActive.AreaData.AreaID);
        mSaveData.SetAreaID(Quest.MenuCategory.Nagoya, NagoyaScrollWheel.areaBannerActive.AreaData == null ? -1 : NagoyaScrollWheel.areaBannerActive.AreaData.AreaID);
        mSaveData.Category = EventButton.category;
        mSaveData.Save();
    }

    void OnTapReturn()
    {
        // With the stage list open, return only closes the list. It clears the scroll view, resets
        // pinTime and lets all three wheels scroll again before hiding the list. Otherwise it
        // leaves for the Mypage scene.
        if (StageList.gameObject.activeSelf)
        {
            SoundManager.Play(SoundID.SE_0003);
            ScrollView.Delete();
            EventButton.pinTime = null;

            StoryScrollWheel.isScroll = true;
            EventScrollWheel.isScroll = true;
            NagoyaScrollWheel.isScroll = true;
            

            StageList.gameObject.SetActive(false);
        }
        else
        {
            SoundManager.Play(SoundID.SE_0003);
            SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(),false);
        }
    }
}
