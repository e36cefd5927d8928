/*
 * Shows the stage list for one quest area. MakeInfo builds an Info from the area data and the
 * quest-list response, activates the object and passes the Info to SetInfo. SetInfo lays out the
 * titles, tabs and rates, then picks a difficulty. SetDifficulty fills the banners through
 * SetScrollView, which rebuilds them, raises their widget depths and resets panel clipping and
 * position. questListTable uses difficulty plus one (1 to 3) as keys for open areas and key 0
 * otherwise. Awake caches the layout baselines that later calls restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using WebAPI.Gen;

public class QuestStageList : MonoBehaviour
{
    [SerializeField]
    UILabel Area;
    [SerializeField]
    QuestEventButton EventButton;
    [SerializeField]
    UISprite Title;
    [SerializeField]
    UILabel TitleText;
    [SerializeField]
    UILabel Level;

    [SerializeField]
    UILabel UsuallyAchievementRate;
    [SerializeField]
    UILabel SeverityAchievementRate;
    [SerializeField]
    UILabel DemonAchievementRate;
    [SerializeField]
    UIButton UsuallyButton;
    [SerializeField]
    UIButton SeverityButton;
    [SerializeField]
    UIButton DemonButton;

    [SerializeField]
    QuestScrollView QuestScrollView;
    [SerializeField]
    GameObject Quest;
    [SerializeField]
    QuestConfirm Confirm;
    [SerializeField]
    GameObject QuestBannerPrefab;
    [SerializeField]
    GameObject Tab;
    [SerializeField]
    GameObject Request;
    [SerializeField]
    UISprite TopBackground;
    [SerializeField]
    public QuestFieldEffectDialog QuestFieldEffectDialogPrefab;
    [SerializeField]
    QuestCharacterOverDialog CharacterOverDialogPrefab;
    [SerializeField]
    GameObject Emergency;
    [SerializeField]
    QuestRequestButton RequestButton;
    [SerializeField]
    GameObject TitleFrame;
    UILabel mTitleLabel;
    Info mInfo;
    public QuestCharacterOverDialog characterOverDialog { get { return CharacterOverDialogPrefab; } }
    QuestBanner[] mQuestBanners;
    UIPanel mPanel;
    Vector4 mBaseClipRegion;
    Vector3 mBaseLocalPosition;
    bool mIsSetScrollView;
    /// <summary>
    /// Prefix and suffix that SetAchievementRate puts around the numeric rate.
    /// </summary>
    const string AchievementRateName = "達成率";
    const string PercentName = "%";
    /// <summary>
    /// Banner i adds QuestBannerBaseDepth + i * QuestBannerDepthInterval to every widget depth.
    /// Banner 0 gains 1300 and banner 2 gains 1500, so later banners draw above earlier ones.
    /// </summary>
    const int QuestBannerBaseDepth = 1300;
    const int QuestBannerDepthInterval = 100;
    const string QuestBannerBaseName = "QuestBanner";
    /// <summary>
    /// Dragging is enabled only with more than this many banners. With 4 or fewer the list does not
    /// scroll.
    /// </summary>
    const int ScrollNumber = 4;
    static readonly Color DefaultAchievementColor = new Color32(255, 255, 255, 255);
    static readonly Color PerfectAchievementColor = new Color32(255, 255, 0, 255);
    /// <summary>
    /// A rate of this value or more gets the perfect colour.
    /// </summary>
    const int PerfectAchievementNumber = 100;
    /// <summary>
    /// Clip y and height used for a Defense-category area in the Defense or the Recover state.
    /// Every other case restores the clip region cached in Awake.
    /// </summary>
    const int DefenseClippingY = -5;
    const int DefenseClippingW = 470;
    const int RecoverClippingY = -5;
    const int RecoverClippingW = 470;
    /// <summary>
    /// Added to the panel's y when the area is not Open, which is when the difficulty tabs are
    /// hidden.
    /// </summary>
    const int DifficultyOffsetY = 80;
    /// <summary>
    /// Level-label y used when the area is not Open. In the Defense state the title label is also
    /// moved right by emergencyOffsetX from its Awake position.
    /// </summary>
    const float EmergencyLevelY = 250;
    const int emergencyOffsetX = 110;
    /// <summary>
    /// These baselines are captured in Awake so SetInfo can restore them after a non-Open area has
    /// moved the labels.
    /// </summary>
    float mLevelDefaultY;
    Difficulty mDifficulty;
    float mInitTitleX;
    /// <summary>
    /// Order matters: ordinal plus one gives the questListTable key and the value GetDifficulty
    /// returns.
    /// </summary>
    public enum Difficulty
    {
        Usually,
        Severity,
        Demon,
    }

    public Info info
    {
        get { return mInfo; }
    }

    public QuestEventButton eventButton
    {
        get { return EventButton; }
    }

    public GameObject titleFrame
    {
        get { return TitleFrame; }
    }

    #region LabelMaker

    /// <summary>
    /// Story areas whose WorldID is 2 use a separate name set that is shifted one step: its Usually
    /// name equals the default Demon name.
    /// </summary>
    public string GetDifficultyName()
    {
        if (mInfo.areaData.Category == global::Quest.AreaCategory.Story)
        {
            Quest.AreaData areaData = mInfo.areaData as Quest.AreaData;
            if (areaData.WorldID == 2)
            {
                switch (mDifficulty)
                {
                    case Difficulty.Usually:
                        return "鬼難";
                    case Difficulty.Severity:
                        return "超鬼難";
                    case Difficulty.Demon:
                        return "絶鬼難";
                }
            }
        }
        switch (mDifficulty)
        {
            case Difficulty.Usually:
                return "通常";
            case Difficulty.Severity:
                return "困難";
            case Difficulty.Demon:
                return "鬼難";
        }
        // Reached only for values outside the three enum members.
        return string.Empty;
    }

    /// <summary>
    /// Most templates carry a {0} placeholder, but id 6's has none. Unlisted ids such as 2 return
    /// an empty string.
    /// </summary>
    public string GetLimitContent(int condId)
    {
        switch (condId)
        {
            case 1:
                return "{0}属性限定";
            case 3:
                return "{0}限定";
            case 4:
                return "キャラL.v.{0}以上可";
            case 5:
                return "キャラコスト{0}以下";
            case 6:
                return "部隊長スキル無効";
            case 7:
                return "{0}レアリティ限定";
            case 8:
                return "{0}レアリティ以下限定";
            case 9:
                return "{0}以上限定";
        }
        return string.Empty;
    }

    /// <summary>
    /// Maps parameters 1 to 5 to labels. Any other value, including 0, gives an empty string, as in
    /// the other lookups below.
    /// </summary>
    public string GetAttributeName(int condParam)
    {
        switch (condParam)
        {
            case 1:
                return "火";
            case 2:
                return "水";
            case 3:
                return "木";
            case 4:
                return "光";
            case 5:
                return "闇";
        }
        return string.Empty;
    }

    public string GetCharacterName(int condParam)
    {
        switch (condParam)
        {
            case 1:
                return "吸血鬼";
            case 2:
                return "ヨハネ";
            case 3:
                return "人間";
            case 4:
                return "鬼";
        }
        return string.Empty;
    }

    public string GetRarityName(int condParam)
    {
        switch (condParam)
        {
            case 1:
                return "N";
            case 2:
                return "R";
            case 3:
                return "SR";
            case 4:
                return "SSR";
        }
        return string.Empty;
    }

    /// <summary>
    /// Looks up the grade master record by the parameter's decimal text (3 becomes "3") and returns
    /// its name field.
    /// </summary>
    public string GetClassName(int condParam)
    {
        return MasterData.Get<Data.Gen.MstGrade>(condParam.ToString()).mgr_name;
    }

    /// <summary>
    /// Only Story areas get a chapter prefix: chapter 3 with title T gives 第3章, two spaces, then T.
    /// Every other category returns the title unchanged.
    /// </summary>
    public string GetFirstTitle(Quest.AreaCategory category,int chapter,string title)
    {
        string str = string.Empty;
        switch (category)
        {
            case global::Quest.AreaCategory.Story:
                str = "第"+chapter+"章  "+title;
                break;
            default:
                str = title;
                break;
        }
        return str;
    }
    #endregion


    /// <summary>
    /// Holds one area's state, data and per-difficulty quest lists. Each sprite property gives the
    /// Struggle set for any non-Open state. It gives a separate set for Story areas with WorldID 2,
    /// the Story set for other Story areas and the Event set for the rest. The colours check only
    /// Open and Story.
    /// </summary>
    public class Info
    {
        public Quest.AreaStatus state;
        public Quest.AbstractAreaData areaData;

        public string topBackgroundSpriteName
        {
            get
            {
                if (state != global::Quest.AreaStatus.Open)
                    return "QuestListBg_Struggle";

                if (areaData.Category == global::Quest.AreaCategory.Story)
                {
                    Quest.AreaData areaData = this.areaData as Quest.AreaData;
                    if (areaData.WorldID == 2)
                        return "QuestListBg_Nagoya";
                    return "QuestListBg_Story";
                }
                return "QuestListBg_Event";
            }
        }

        public string listBoxSpriteName
        {
            get
            {
                if (state != global::Quest.AreaStatus.Open)
                    return "QuestListBox_Struggle";

                if (areaData.Category == global::Quest.AreaCategory.Story)
                {
                    Quest.AreaData areaData = this.areaData as Quest.AreaData;
                    if (areaData.WorldID == 2)
                        return "QuestListBox_Nagoya";
                    return "QuestListBox_Story";
                }
                return "QuestListBox_Event";
            }
        }

        public string listBoxOnSpriteName
        {
            get
            {
                if (state != global::Quest.AreaStatus.Open)
                    return "QuestListBox_Struggle_on";

                if (areaData.Category == global::Quest.AreaCategory.Story)
                {
                    Quest.AreaData areaData = this.areaData as Quest.AreaData;
                    if (areaData.WorldID == 2)
                        return "QuestListBox_Nagoya_on";
                    return "QuestListBox_Story_on";
                }
                return "QuestListBox_Event_on";
            }
        }

        public string titleSpriteName
        {
            get
            {
                if (state != global::Quest.AreaStatus.Open)
                    return "QuestListTitle_Struggle";

                if (areaData.Category == global::Quest.AreaCategory.Story)
                {
                    Quest.AreaData areaData = this.areaData as Quest.AreaData;
                    if (areaData.WorldID == 2)
                        return "QuestListTitle_Day";
                    return "QuestListTitle_Story";
                }
                return "QuestListTitle_Event";
            }
        }

        public Color effectColor
        {
            get
            {
                if (state != global::Quest.AreaStatus.Open)
                    return new Color32(150, 10, 10, 255);

                if (areaData.Category == global::Quest.AreaCategory.Story)
                {
                    return new Color32(80, 118, 44, 255);
                }

                return new Color32(134, 47, 139, 255);
            }
        }

        public Color titleEffectColor
        {
            get
            {
                if (state != global::Quest.AreaStatus.Open)
                    return new Color32(150, 10, 10, 255);

                if (areaData.Category == global::Quest.AreaCategory.Story)
                {
                    return new Color32(7, 51, 16, 255);
                }

                return new Color32(134, 47, 139, 255);
            }
        }

        /// <summary>
        /// Keys are 1 to 3 for the difficulties of an open area and 0 for the single list used
        /// otherwise, as SetDifficulty reads them.
        /// </summary>
        public Dictionary<int, Quest.QuestListData> questListTable;
        public string title;
        public DateTime closeDateTime;
    }

    /// <summary>
    /// closeDateTime comes from DefenseCloseTime while a defense area is in defense at
    /// WebAPI.Time.Now, and from RecoverCloseTime otherwise. Non-defense areas are cast to AreaData
    /// and use its CloseTime.
    /// </summary>
    public void MakeInfo(Quest.AbstractAreaData areaData, GetUserQuestList.GetUserQuestListResponse result)
    {
        var dictionary = global::Quest.QuestListData.FromAPIResponse(areaData, result.user_quest_list);
        Quest.DefenseAreaData defenseArea = areaData as Quest.DefenseAreaData;
        Info info = new Info()
        {
            areaData = areaData,
            state = (Quest.AreaStatus)result.area_status,
            questListTable = dictionary,
            title = GetFirstTitle(areaData.Category,areaData.ChapterNo,areaData.AreaName),
            closeDateTime = defenseArea != null ? defenseArea.IsInDefense(WebAPI.Time.Now) ? defenseArea.DefenseCloseTime : defenseArea.RecoverCloseTime : (areaData as Quest.AreaData).CloseTime,
        };
        // Start hides this object, so it becomes visible only here, just before SetInfo fills it.
        gameObject.SetActive(true);
        SetInfo(info);
    }

    public void SetInfo(Info info)
    {
        mInfo = info;

        // チュートリアル
        EventButton.questTutorialController.SetNextEvent();
        {
            // Only defense areas carry a release cost; every other area gives the request button
            // 0.
            int cost = 0;
            if (mInfo.areaData is Quest.DefenseAreaData)
                cost = (mInfo.areaData as Quest.DefenseAreaData).ReleaseCost;

            RequestButton.Init(cost);
        }

        // The chapter label is hidden when the chapter name is null or empty.
        if (string.IsNullOrEmpty(mInfo.areaData.ChapterName))
        {
            Area.gameObject.SetActive(false);
        }
        else
        {
            Area.gameObject.SetActive(true);
            Area.text = mInfo.areaData.ChapterName;
        }

        // 緊急名設定
        var levelPos = Level.transform.localPosition;
        // Any non-Open state raises the level label and shows the request. Only the Defense state
        // also moves the title right by emergencyOffsetX (an initial x of 0 becomes 110) and shows
        // the emergency marker.
        if(mInfo.state!=global::Quest.AreaStatus.Open)
        {
            levelPos.y = EmergencyLevelY;
            if (mInfo.state==global::Quest.AreaStatus.Defense)
            {
                mTitleLabel.transform.localPosition = new Vector3(mInitTitleX + emergencyOffsetX, mTitleLabel.transform.localPosition.y, mTitleLabel.transform.localPosition.z);
                Emergency.SetActive(true);
            }
            else
            {
                mTitleLabel.transform.localPosition = new Vector3(mInitTitleX, mTitleLabel.transform.localPosition.y, mTitleLabel.transform.localPosition.z);
                Emergency.SetActive(false);
            }
            mTitleLabel.text = mInfo.title;
            Request.SetActive(true);
        }
        else
        {
            mTitleLabel.transform.localPosition = new Vector3(mInitTitleX, mTitleLabel.transform.localPosition.y, mTitleLabel.transform.localPosition.z);
            levelPos.y = mLevelDefaultY;
            Request.SetActive(false);
            mTitleLabel.text = mInfo.title;
            Emergency.SetActive(false);
        }
        // localPosition returns a struct copy, so the edited copy must be assigned back to take
        // effect.
        Level.transform.localPosition = levelPos;
        Title.spriteName = mInfo.titleSpriteName;
        TopBackground.spriteName = mInfo.topBackgroundSpriteName;
        TitleText.effectColor = mInfo.titleEffectColor;

        if (mInfo.state==global::Quest.AreaStatus.Open)
        {
            Tab.SetActive(true);

            DemonButton.gameObject.SetActive(true);
            SeverityButton.gameObject.SetActive(true);
            UsuallyButton.gameObject.SetActive(true);

            // Story areas with WorldID 2 get their own tab sprites. Unlike the others, this set's
            // Usually disabled sprite is the same as its normal one.
            if (mInfo.areaData.Category == global::Quest.AreaCategory.Story && (mInfo.areaData as Quest.AreaData).WorldID == 2)
            {
                UsuallyButton.normalSprite = UsuallyButton.hoverSprite = "tab_nagoya_oni";
                UsuallyButton.pressedSprite = "tab_nagoya_oni_on";
                UsuallyButton.disabledSprite = "tab_nagoya_oni";

                SeverityButton.normalSprite = SeverityButton.hoverSprite = "tab_nagoya_chouoni";
                SeverityButton.pressedSprite = "tab_nagoya_chouoni_on";
                SeverityButton.disabledSprite = "tab_nagoya_chouoni_grayout";

                DemonButton.normalSprite = DemonButton.hoverSprite = "tab_nagoya_zetuoni";
                DemonButton.pressedSprite = "tab_nagoya_zetuoni_on";
                DemonButton.disabledSprite = "tab_nagoya_zetuoni_grayout";
            }
            else
            {
                UsuallyButton.normalSprite = UsuallyButton.hoverSprite = "tab_normal";
                UsuallyButton.pressedSprite = "tab_normal_on";
                UsuallyButton.disabledSprite = "tab_normal_grayout";

                SeverityButton.normalSprite = SeverityButton.hoverSprite = "tab_kakoku";
                SeverityButton.pressedSprite = "tab_kakoku_on";
                SeverityButton.disabledSprite = "tab_kakoku_grayout";

                DemonButton.normalSprite = DemonButton.hoverSprite = "tab_oni";
                DemonButton.pressedSprite = "tab_oni_on";
                DemonButton.disabledSprite = "tab_oni_grayout";
            }

            // A difficulty without a list entry shows a rate of 0.
            SetAchievementRate(
                UsuallyAchievementRate,
                mInfo.questListTable.ContainsKey((int)Difficulty.Usually + 1) ? mInfo.questListTable[(int)Difficulty.Usually + 1].Rate : 0
                );
            SetAchievementRate(
                SeverityAchievementRate,
                mInfo.questListTable.ContainsKey((int)Difficulty.Severity + 1) ? mInfo.questListTable[(int)Difficulty.Severity + 1].Rate : 0
                );
            SetAchievementRate(
                DemonAchievementRate,
                mInfo.questListTable.ContainsKey((int)Difficulty.Demon + 1) ? mInfo.questListTable[(int)Difficulty.Demon + 1].Rate : 0
                );

            // All three components are switched back on first, because an earlier SetDifficulty
            // may have turned the selected tab's off. isEnabled then greys out each tab that has
            // no list, and SetState shows this at once.
            UsuallyButton.enabled = true;
            SeverityButton.enabled = true;
            DemonButton.enabled = true;

            UsuallyButton.isEnabled = mInfo.questListTable.ContainsKey((int)Difficulty.Usually + 1);
            SeverityButton.isEnabled = mInfo.questListTable.ContainsKey((int)Difficulty.Severity + 1);
            DemonButton.isEnabled = mInfo.questListTable.ContainsKey((int)Difficulty.Demon + 1);
            UsuallyButton.SetState(UsuallyButton.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled,true);
            SeverityButton.SetState(SeverityButton.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled,true);
            DemonButton.SetState(DemonButton.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled,true);
            
            // Starts on the hardest difficulty that has a list and falls back to Usually. For
            // example, keys {1, 2} start on Severity.
            if (mInfo.questListTable.ContainsKey((int)Difficulty.Demon + 1))
                SetDifficulty(Difficulty.Demon);
            else if (mInfo.questListTable.ContainsKey((int)Difficulty.Severity + 1))
                SetDifficulty(Difficulty.Severity);
            else
                SetDifficulty(Difficulty.Usually);
        }
        else
        {
            Tab.SetActive(false);

            DemonButton.gameObject.SetActive(false);
            SeverityButton.gameObject.SetActive(false);
            UsuallyButton.gameObject.SetActive(false);

            // Non-open areas must be DefenseAreaData. Their 1-based Difficulty becomes the enum by
            // subtracting one. It sets GetDifficulty and the name, but the banners come from key
            // 0.
            SetDifficulty((Difficulty)(info.areaData as Quest.DefenseAreaData).Difficulty - 1);
        }
    }

    /// <summary>
    /// Below 100 the label uses the default colour, and at 100 or more the perfect colour. For
    /// example, 100 shows the prefix, 100 and the suffix in yellow.
    /// </summary>
    private void SetAchievementRate(UILabel label, int achivementRate)
    {
        label.text = AchievementRateName + achivementRate + PercentName;
        label.color = achivementRate < PerfectAchievementNumber ? DefaultAchievementColor : PerfectAchievementColor;
    }

    /// <summary>
    /// For an Open area, turns off the UIButton component of the selected tab only and marks that
    /// tab Pressed. It then shows the recommended level and banners for key difficulty plus one,
    /// which must exist in questListTable.
    /// </summary>
    public void SetDifficulty(Difficulty difficulty)
    {
        mDifficulty = difficulty;
        if (mInfo.state==global::Quest.AreaStatus.Open)
        {
            UsuallyButton.enabled = difficulty != Difficulty.Usually;
            SeverityButton.enabled = difficulty != Difficulty.Severity;
            DemonButton.enabled = difficulty != Difficulty.Demon;

            switch (difficulty)
            {
                case Difficulty.Usually:
                    UsuallyButton.SetState(UIButtonColor.State.Pressed, true);
                    Level.text = string.Format("推奨部隊Lv.{0}", mInfo.questListTable[1].Rank);
                    SetScrollView(mInfo.questListTable[1].QuestList.ToArray());
                    break;
                case Difficulty.Severity:
                    SeverityButton.SetState(UIButtonColor.State.Pressed, true);
                    Level.text = string.Format("推奨部隊Lv.{0}", mInfo.questListTable[2].Rank);
                    SetScrollView(mInfo.questListTable[2].QuestList.ToArray());
                    break;
                case Difficulty.Demon:
                    DemonButton.SetState(UIButtonColor.State.Pressed, true);
                    Level.text = string.Format("推奨部隊Lv.{0}", mInfo.questListTable[3].Rank);
                    SetScrollView(mInfo.questListTable[3].QuestList.ToArray());
                    break;
            }
        }
        else
        {
            // Non-open areas have one list stored under key 0, whatever the difficulty.
            Level.text = string.Format("推奨部隊Lv.{0}", mInfo.questListTable[0].Rank);
            SetScrollView(mInfo.questListTable[0].QuestList.ToArray());
        }
    }

    /// <summary>
    /// Returns the questListTable key of the current difficulty, for example 3 for Demon.
    /// </summary>
    public int GetDifficulty()
    {
        return (int)mDifficulty + 1;
    }

    /// <summary>
    /// Caches the title label, its x, the level label's y and the scroll view's parent panel with
    /// its clip region. SetInfo and SetScrollView restore these, so Awake must run before them.
    /// </summary>
    void Awake()
    {
        mTitleLabel = Title.GetComponentInChildren<UILabel>();
        mInitTitleX = mTitleLabel.transform.localPosition.x;
        mLevelDefaultY = Level.transform.localPosition.y;
        mPanel = this.QuestScrollView.transform.parent.GetComponent<UIPanel>();
        mBaseClipRegion = mPanel.baseClipRegion;

        EventDelegate.Set(UsuallyButton.onClick, () => OnTapDifficulty(Difficulty.Usually));
        EventDelegate.Set(SeverityButton.onClick, () => OnTapDifficulty(Difficulty.Severity));
        EventDelegate.Set(DemonButton.onClick, () => OnTapDifficulty(Difficulty.Demon));
    }


    void OnTapDifficulty(Difficulty difficulty)
    {
        SoundManager.Play(SoundID.SE_0002);
        SetDifficulty(difficulty);
    }

    /// <summary>
    /// Keeps the list hidden on first activation; it is shown only through MakeInfo.
    /// </summary>
    void Start()
    {
        gameObject.SetActive(false);
    }

    void SetScrollView(Quest.QuestData[] bannerInfos)
    {
        // Old banners are deleted even when the new array is empty. The list then stays empty, and
        // clipping and position keep their previous values.
        var scrollView = QuestScrollView.GetComponent<UIScrollView>();
        QuestScrollView.Delete();

        if (0 < bannerInfos.Length)
        {
            if (mInfo.areaData.Category == global::Quest.AreaCategory.Defense && mInfo.state == global::Quest.AreaStatus.Defense)
            {
                var t = mBaseClipRegion;
                t.y = DefenseClippingY;
                t.w = DefenseClippingW;
                mPanel.baseClipRegion = t;
            }
            else if (mInfo.areaData.Category == global::Quest.AreaCategory.Defense && mInfo.state == global::Quest.AreaStatus.Recover)
            {
                var t = mBaseClipRegion;
                t.y = RecoverClippingY;
                t.w = RecoverClippingW;
                mPanel.baseClipRegion = t;
            }
            else
            {
                mPanel.baseClipRegion = mBaseClipRegion;
            }

            // The tutorial controller receives every banner and, separately, the first one.
            var questGameObjects = QuestScrollView.Create(QuestBannerPrefab, bannerInfos.Length);
            eventButton.questTutorialController.SetBannerCollider(questGameObjects, questGameObjects[0]);

            mQuestBanners = new QuestBanner[questGameObjects.Length];
            for (int i = 0; i < questGameObjects.Length; ++i)
            {
                mQuestBanners[i] = questGameObjects[i].GetComponent<QuestBanner>();
                mQuestBanners[i].gameObject.name = QuestBannerBaseName + i;
                // Passing true also collects widgets on inactive children, so their depths are
                // raised as well.
                var widgetContainers = questGameObjects[i].GetComponentsInChildren<UIWidget>(true);
                foreach (var c in widgetContainers)
                {
                    c.depth += QuestBannerBaseDepth + i * QuestBannerDepthInterval;
                }

                mQuestBanners[i].Confirm = Confirm;
                mQuestBanners[i].QuestObject = Quest;
                mQuestBanners[i].StageList = this;
                mQuestBanners[i].SetInfo(bannerInfos[i], mInfo);
            }

            // The panel's base position is captured once, on the first populated call. Resetting
            // to it each time stops the offset from adding up: a base y of 0 becomes 80 for a
            // non-Open area and goes back to 0 for the next Open one.
            if (!mIsSetScrollView)
            {
                mBaseLocalPosition = mPanel.transform.localPosition;
                mIsSetScrollView = true;
            }
            mPanel.transform.localPosition = mBaseLocalPosition;

            if (mInfo.state != global::Quest.AreaStatus.Open)
            {
                var v = mPanel.transform.localPosition;
                v.y += DifficultyOffsetY;
                mPanel.transform.localPosition = v;
            }

            // The clip offset's y is the negated panel y, so y 80 gives -80. This balances the
            // panel move so the visible window stays at the same place.
            var offset = mPanel.clipOffset;
            offset.y = -mPanel.transform.localPosition.y;
            mPanel.clipOffset = offset;
            scrollView.enabled = bannerInfos.Length > ScrollNumber;
        }
    }
}
