/*
 * Drives one quest banner in the stage list. SetInfo fills the labels, badges, rating icons,
 * attribute markers and button sprites from a QuestData and the stage list's display info, and
 * Update rewrites the remaining-time text every frame. A click checks the player's stamina cap and
 * card capacity. It then either opens the confirm window directly during one tutorial step or goes
 * through the support selection scene first. StageList, Confirm and QuestObject are public fields
 * assigned from outside, and the click paths and time display read them, so they must be set
 * first.
 */
using UnityEngine;
using WebAPI;

[RequireComponent(typeof(UIButton))]
public class QuestBanner : MonoBehaviour
{
	[SerializeField]
	private UILabel Title;
	[SerializeField]
	private UILabel BattleNumber;
	[SerializeField]
	private UILabel ConsumptionStamina;
	[SerializeField]
	private UISprite New;
	[SerializeField]
	private UISprite Clear;
	[SerializeField]
	private UISprite[] EvalutionIcons;
	[SerializeField]
	private string EvalutionActiveName;
	[SerializeField]
	private GameObject AdventAttributesOrange;
	[SerializeField]
	private GameObject AdventAttributesGreen;
	[SerializeField]
	private GameObject AdventAttributesBlue;
	[SerializeField]
	private GameObject AdventAttributesYellow;
	[SerializeField]
	private GameObject AdventAttributesPurple;
	[SerializeField]
	private UILabel AttributeLimit;
	[SerializeField]
	private UILabel TimeText;
	[SerializeField]
	private GameObject MessageDialogPrefab;
	[SerializeField]
	private GameObject TimeSprite;
	[SerializeField]
	private UIButton mButton;
	[SerializeField]
	private Animator mAnimator;
    [SerializeField]
    private UIButton FieldEffectButton;

    private static readonly string RemainingTimeName = "残り";
    private static readonly string DayName = "日間";
    private static readonly string HourName = "時間";
    private static readonly string MinuteName = "分";

    private static readonly string StaminaLackCaption = string.Empty;

    private static readonly string StaminaLackMessage =
        "スタミナ最大値が不足しています。\n"+
        "プレイヤーRANKを上げ、再度\n"+
        "挑戦してください。";

    private static readonly string DefaultEvalutionName = "hyouka_icon";

    //汎用コンフィームウィンドウ.
    [HideInInspector]
    public QuestConfirm Confirm;
    //出撃準備画面.
    [HideInInspector]
    public QuestStageList StageList;
    //Questイベント用のゲームオブジェクト管理用.
    [HideInInspector]
    public GameObject QuestObject;
    
    /// <summary>
    /// 支援選択が戻った
    /// </summary>
    private SupportSelectionScene mSupportSelectionScene;
    //クエストの情報.
    private Quest.QuestData mQuestData;
    //クエストステージリストの情報.
    private QuestStageList.Info mStageListInfo;

	/// <summary>
	/// Stores the quest and display info that OnClick and the field effect dialog use later, then
	/// configures each child widget.
	/// </summary>
	public void SetInfo(Quest.QuestData data, QuestStageList.Info stageListInfo)
	{
		mQuestData = data;
        mStageListInfo = stageListInfo;

		Title.text = mQuestData.QuestName;
        Title.effectColor = mStageListInfo.effectColor;

		BattleNumber.text = mQuestData.EnemyCount.ToString();
        ConsumptionStamina.text = mQuestData.GetCostStamina().ToString();

		// New takes priority over Clear: a quest flagged new shows only the New badge even if it
		// has clears, and only this state runs the animator.
		if (mQuestData.IsNew)
		{
			New.gameObject.SetActive(true);
			Clear.gameObject.SetActive(false);
			mAnimator.enabled = true;
		}
		else if (mQuestData.ClearCount > 0)
		{
			New.gameObject.SetActive(false);
			Clear.gameObject.SetActive(true);
			mAnimator.enabled = false;
		}
		else
		{
			New.gameObject.SetActive(false);
			Clear.gameObject.SetActive(false);
			mAnimator.enabled = false;
		}

		// In an open area the first BestValue icons get the active sprite and the rest get the
		// default one. For example, BestValue 2 with three icons gives two active and one default.
		// In any other state all icons are hidden.
		if (StageList.info.state == Quest.AreaStatus.Open)
		{
			for (int i = 0; i < EvalutionIcons.Length; i++)
			{
				if (i < mQuestData.BestValue)
				{
					EvalutionIcons[i].spriteName = EvalutionActiveName;
				}
				else
				{
					EvalutionIcons[i].spriteName = DefaultEvalutionName;
				}
			}
		}
		else
		{
			for (int i = 0; i < EvalutionIcons.Length; i++)
			{
				EvalutionIcons[i].gameObject.SetActive(false);
			}
		}

        //常設クエストの時は時間を表示しない.
        if (mStageListInfo.areaData.Category != Quest.AreaCategory.Story
            || (mStageListInfo.areaData.Category == Quest.AreaCategory.Defense
                && mStageListInfo.state !=
        	Quest.AreaStatus.Open))
        {
            // Reached for any area whose category is not Story.
            SetTime();
        	TimeText.gameObject.SetActive(true);
			TimeSprite.SetActive(true);
        }
        else
        {
        	TimeText.gameObject.SetActive(false);
			TimeSprite.SetActive(false);
        }
        
        // CondID 0 means no restriction. Otherwise the stage list supplies a format string for the
        // condition kind and GetCondName supplies the value put into it. OnClick later copies this
        // label text into the confirm info.
        if (mQuestData.CondID == 0)
        {
            AttributeLimit.gameObject.SetActive(false);
        }
        else
        {
            AttributeLimit.gameObject.SetActive(true);
            AttributeLimit.text = string.Format(StageList.GetLimitContent(mQuestData.CondID), GetCondName(mQuestData.CondID, mQuestData.CondParam));
        }
        
		// Attributes is a bit mask, so several markers can show at once.
		AdventAttributesOrange.SetActive((mQuestData.GetAttributes() & Quest.QuestAttributes.Fire) != 0);
		AdventAttributesBlue.SetActive((mQuestData.GetAttributes() & Quest.QuestAttributes.Water) != 0);
		AdventAttributesGreen.SetActive((mQuestData.GetAttributes() & Quest.QuestAttributes.Tree) != 0);
		AdventAttributesPurple.SetActive((mQuestData.GetAttributes() & Quest.QuestAttributes.Darkness) != 0);
		AdventAttributesYellow.SetActive((mQuestData.GetAttributes() & Quest.QuestAttributes.Light) != 0);

		mButton.normalSprite = mStageListInfo.listBoxSpriteName;
		mButton.hoverSprite = mStageListInfo.listBoxSpriteName;
		mButton.pressedSprite = mStageListInfo.listBoxOnSpriteName;
		mButton.disabledSprite = mStageListInfo.listBoxSpriteName;

        // When effects exist, EventDelegate.Set replaces any earlier handler, so calling SetInfo
        // again does not stack handlers.
        if (mQuestData.FieldEffects.Count == 0) {
            FieldEffectButton.gameObject.SetActive(false);
        }
        else {
            EventDelegate.Set(FieldEffectButton.onClick, OnTapFieldEffectButton);
        }
	}

    /// <summary>
    /// Runs every frame while active, so the remaining time counts down without another SetInfo.
    /// </summary>
    private void Update()
    {
        SetTime();
    }
	
	/// <summary>
	/// Invoked by NGUI's OnClick message to this object.
	/// </summary>
	private void OnClick()
	{
        SoundManager.Play(SoundID.SE_0002, false, 2);

        // クエストチュートリアル管理.
        StageList.eventButton.questTutorialController.SetNextEvent();

        // Compares against the maximum stamina, not the current stamina, which matches the failure
        // message. If the card count exceeds capacity, the character-over dialog opens instead of
        // the quest flow.
        if (PlayerData.Status.MaxAP >= mQuestData.GetCostStamina())
		{
            if (PlayerData.Card.Count > PlayerData.Status.CardCapacity) {
                var dialog = CommonUI.OpenDialog(StageList.characterOverDialog.gameObject).GetComponent<QuestCharacterOverDialog>();
                dialog.Init(this.transform);
            } else {
                var confirmInfo = new QuestConfirm.Info();
                confirmInfo.data = mQuestData;
                confirmInfo.title = StageList.info.title;
                confirmInfo.consumptionStamina = mQuestData.GetCostStamina();
                confirmInfo.questId = mQuestData.QuestID;
                confirmInfo.areaManagerId = mQuestData.QuestListData.AreaData.AreaID;
                confirmInfo.difficulty = StageList.GetDifficultyName();
                confirmInfo.questName = mQuestData.QuestName;
                confirmInfo.condId = mQuestData.CondID;
                confirmInfo.condParam = mQuestData.CondParam;
                confirmInfo.condName = AttributeLimit.text;

                // フィールドカプリチュート中のみ支援選択チュートリアルなしで進む.
                if (StageList.eventButton.questTutorialController.tutorialFlag == TutorialFlag.SelectQuest1)
                {
                    // In this tutorial step the confirm window opens at once and the tutorial
                    // advances again.
                    Confirm.Create(confirmInfo);
                    QuestObject.SetActive(false);
                    StageList.eventButton.questTutorialController.SetNextEvent();
                } else {
                     // The first callback runs when the support scene opens: it caches that
                     // scene's component by name once and hides the stage list. The second runs
                     // when the player leaves the support scene. It shows the list again and opens
                     // confirm only if isReturn is false, passing the scene along so its selection
                     // can be kept.
                     SupportSelectionScene.Open(
                        () =>
                        {
                            if (mSupportSelectionScene == null) {
                                mSupportSelectionScene = GameObject.Find("SupportSelectionScene").GetComponent<SupportSelectionScene>();
                            }
                            
                            this.StageList.gameObject.SetActive(false);
                            this.StageList.titleFrame.SetActive(false);
                        },
                        () =>
                        {
                            this.StageList.gameObject.SetActive(true);
                            this.StageList.titleFrame.SetActive(true);

                            if (!mSupportSelectionScene.isReturn) {
                                // 支援選択から戻ってきた時に選置キャラクター情報を保存出来るように
                                confirmInfo.supportSelectionScene = mSupportSelectionScene;

                                Confirm.Create(confirmInfo);
                                QuestObject.SetActive(false);
                                StageList.eventButton.questTutorialController.SetNextEvent();
                             }
                        });
                }   
            }
        }
		else
		{
			// Only an OK button is offered here, and OnOk then closes the stage list.
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
			dialog.SetMessage(StaminaLackCaption, StaminaLackMessage);
			dialog.AddButton("OK", OnOk, "bule");
		}
	}

    /// <summary>
    /// Re-enables scrolling on every QuestScrollWheel in the scene before hiding the stage list.
    /// </summary>
    private void OnOk()
    {
        var scrollList = GameObject.FindObjectsOfType<QuestScrollWheel>();
        foreach (var scroll in scrollList)
        {
            scroll.isScroll = true;
        }
        StageList.gameObject.SetActive(false);
    }

	private void OnEnable()
	{
		mAnimator.SetTrigger("Dummy");
	}

	/// <summary>
	/// Maps a condition ID to the text put into the limit label. IDs 4 to 6 use the parameter
	/// number itself, and an unlisted ID gives an empty string.
	/// </summary>
	private string GetCondName(int condId, int condParam)
	{
		switch (condId)
		{
			// 属性推奨.
			case 1:
				return StageList.GetAttributeName(condParam);
			// キャラクター推奨.
			case 3:
				return StageList.GetCharacterName(condParam);
			// レア度推奨.
			case 4:
			case 5:
			case 6:
				return condParam.ToString();
			// 種族推奨 or 宗派推奨.
			case 7:
			case 8:
				return StageList.GetRarityName(condParam);
			// 職業推奨.
			case 9:
				return StageList.GetClassName(condParam);
			default: return string.Empty;
		}
	}

    /// <summary>
    /// 残り時間を設定する
    /// </summary>
	private void SetTime()
    {
        // Uses the largest unit that fits, always rounding up. With 90 minutes left, minute is 90,
        // which is over 60, so hour is ceil(1.5) = 2 and the hour unit is shown. With 30 hours
        // left, hour is 30, which is over 24, so day is ceil(1.25) = 2. Only the minute branch
        // clamps a passed deadline to 0, and the number is wrapped in NGUI red color tags.
        var distance = StageList.info.closeDateTime - WebAPI.Time.Now;
        var minute = Mathf.CeilToInt((float)distance.TotalMinutes);
        if (minute <= 60)
        {
            if (minute < 0)
            {
                minute = 0;
            }
            TimeText.text = RemainingTimeName + "[FF0000]" + minute + "[-]" + MinuteName;
            return;
        }

        var hour = Mathf.CeilToInt((float)distance.TotalHours);
        if (hour <= 24)
        {
            TimeText.text = RemainingTimeName + "[FF0000]" + hour + "[-]" + HourName;
            return;
        }

        var day = Mathf.CeilToInt((float)distance.TotalDays);
        TimeText.text = RemainingTimeName + "[FF0000]" + day + "[-]" + DayName;
    }

    /// <summary>
    /// Opens the dialog that lists this quest's field effects. The button gets this handler only
    /// when that list is not empty.
    /// </summary>
    private void OnTapFieldEffectButton()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);

        var dialog = CommonUI.OpenDialog(this.StageList.QuestFieldEffectDialogPrefab.gameObject).GetComponent<QuestFieldEffectDialog>();
        dialog.SetData(mQuestData.FieldEffects);
    }
}
