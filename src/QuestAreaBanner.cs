/*
 * Drives one area button on the quest map: it fills in title, chapter, quest count, campaign
 * label, clear and new badges and a countdown, and picks button sprites by area category. SetInfo
 * takes an AreaData and asks the shared QuestEventButton whether a defense entry shares its
 * chapter. It then picks Normal, Defense or Recover from that button's time and renders through
 * SetState. While in Defense or Recover, Update re-checks the state each frame, re-renders when it
 * changes, and then refreshes the countdown. Awake must run before SetInfo, because it finds the
 * event button and caches the components that SetState uses.
 */
using UnityEngine;
using Quest;
using System;

public class QuestAreaBanner : MonoBehaviour
{

	[SerializeField]
	private UILabel Title;

	[SerializeField]
	private UILabel Area;

	[SerializeField]
	private GameObject New;

	[SerializeField]
	private GameObject Clear;

	[SerializeField]
	private UILabel Campaign;

	[SerializeField]
	private UILabel QuestNumber;

	[SerializeField]
	private UILabel TimeText;

	[SerializeField]
	private GameObject Raid;

	[SerializeField]
	private bool IsCenter;

	[SerializeField]
	private GameObject Timelc;

	/// <summary>
	/// Update only re-checks this while it is Defense or Recover, so once it becomes Normal it
	/// stays Normal until SetInfo runs again.
	/// </summary>
	private Quest.QuestStageButtonState state;

	/// <summary>
	/// Taken from the QuestNumber label's authored text in Awake; SetState appends the quest count
	/// to it, so the label's initial text serves as a fixed prefix.
	/// </summary>
	private string mQuestNumberName;

	private UISprite mSprite;

	private UIButton mButton;

	private Animator mAnimator;

	/// <summary>
	/// Trigger name last fired by SetAnimator; OnEnable replays it whenever the banner is
	/// re-enabled with the Animator on.
	/// </summary>
	private string mAnimatorName;

	/// <summary>
	/// These wrap the chapter number in the centre title, e.g. chapter 3 gives ChaperLeft + "3" +
	/// ChaperRight + area name.
	/// </summary>
	private string ChaperLeft = "第";
	private string ChaperRight = "章　";
	private string RemainingTimeName = "残り";

	private string DayName = "日間";
	private string HourName = "時間";
	private string MinuteName = "分";

	private QuestEventButton mEventButton;

	private Quest.AreaData mAreaData;

	public Quest.AreaData AreaData
	{
		get { return this.mAreaData; }
	}

	/// <summary>
	/// Maps campaign IDs 1 to 5 to a format string, and any other ID to an empty result. Value is
	/// per hundred: below 100 it is shown as a reciprocal, e.g. 50 gives 100/50 = 2 and "1/2",
	/// while 33 gives 3.03, rounded up to "1/4". At 100 or above it is divided by 100 and rounded
	/// up, so 150 gives "2".
	/// </summary>
	private string GetCampaignText(Quest.AbstractAreaData data)
	{
		string name = string.Empty;

		switch (data.CampaignInfo.ID)
		{
			case 1:
				name = "ドロップ率{0}倍キャンペーン";
				break;
			case 2:
				name = "消費スタミナ{0}キャンペーン";
				break;
			case 3:
				name = "獲得防衛ポイント{0}倍キャンペーン";
				break;
			case 4:
				name = "獲得キャラEXP{0}倍キャンペーン";
				break;
			case 5:
				name = "獲得ゴールド{0}倍キャンペーン";
				break;
		}

		if (string.IsNullOrEmpty(name))
		{
			return string.Empty;
		}

		
		if (data.CampaignInfo.Value < 100)
		{
			var value = Mathf.CeilToInt(100f / data.CampaignInfo.Value);
			var rate = "1/" + value;
			return string.Format(name, rate);
		}
		else
		{
			var value = Mathf.CeilToInt(data.CampaignInfo.Value / 100f).ToString();
			return string.Format(name, value);
		}
	}

	/// <summary>
	/// Must be called after Awake, since it uses the event button that Awake looks up.
	/// </summary>
	public void SetInfo(Quest.AreaData data)
	{
		this.mAreaData = data;

		var defenseData = this.mEventButton.GetDefenseAreaData(this.mAreaData);

		if (defenseData != null)
		{
			if (defenseData.IsInDefense(this.mEventButton.GetTime()))
			{
				this.state = Quest.QuestStageButtonState.Defense;
			}
			else if (defenseData.IsInRecover(this.mEventButton.GetTime()))
			{
				this.state = Quest.QuestStageButtonState.Recover;
			}
			else
			{
				this.state = Quest.QuestStageButtonState.Normal;
			}
		}
		else
		{
			this.state = Quest.QuestStageButtonState.Normal;
		}

		// When a defense entry exists it is rendered even in Normal state; Update, by contrast,
		// renders the plain area data once the state changes to Normal.
		this.SetState(defenseData ?? (Quest.AbstractAreaData)this.mAreaData, this.state);
	}

	private void Awake()
	{
		if (QuestNumber != null)
		{
			// Read before any SetState call overwrites the label text.
			mQuestNumberName = QuestNumber.text;
		}

		this.mSprite = this.GetComponent<UISprite>();
		this.mButton = this.GetComponent<UIButton>();
		this.mAnimator = this.GetComponent<Animator>();

		this.mEventButton = FindObjectOfType<QuestEventButton>();
		// The handler looks up the defense entry at click time rather than capturing it, so the
		// click follows the current lookup table.
		EventDelegate.Set(this.mButton.onClick, () =>
		{
			this.mEventButton.OnSelectArea(this.mEventButton.GetDefenseAreaData(this.mAreaData) ?? (Quest.AbstractAreaData)this.mAreaData);
		});
	}

	private void Update()
	{
		if (this.state == Quest.QuestStageButtonState.Defense || this.state == Quest.QuestStageButtonState.Recover)
		{
			// Non-null here, because Defense and Recover are only assigned when a defense entry
			// was found for this chapter.
			var defenseAreaData = this.mEventButton.GetDefenseAreaData(this.mAreaData);

			var oldState = this.state;
			if (defenseAreaData.IsInDefense(this.mEventButton.GetTime()))
			{
				this.state = Quest.QuestStageButtonState.Defense;
			}
			else if (defenseAreaData.IsInRecover(this.mEventButton.GetTime()))
			{
				this.state = Quest.QuestStageButtonState.Recover;
			}
			else
			{
				this.state = Quest.QuestStageButtonState.Normal;
			}
			var newState = this.state;

			// SetState re-triggers animations, so it is called only on an actual change and not
			// every frame.
			if (oldState != newState)
			{
				if (newState == QuestStageButtonState.Normal)
				{
					this.SetState(this.mAreaData, newState);
				}
				else
				{
					this.SetState(defenseAreaData, newState);
				}
			}
		}

		this.SetTime();
	}

	/// <summary>
	/// Counts down to the area close time in Normal state, and otherwise to the defense or recover
	/// close time. It measures against WebAPI.Time.Now rather than the event button's pinned time.
	/// </summary>
	private void SetTime()
	{
		if (TimeText == null)
		{
			return;
		}

		var defenseAreaData = this.mEventButton.GetDefenseAreaData(this.mAreaData);

		DateTime endTime = (this.state == QuestStageButtonState.Normal)
			? this.mAreaData.CloseTime
			: (this.state == QuestStageButtonState.Defense ? defenseAreaData.DefenseCloseTime : defenseAreaData.RecoverCloseTime);

		var remainingTime = endTime - WebAPI.Time.Now;

		// Values are rounded up before choosing a unit: 61 minutes exceeds 60, so it becomes 1.02
		// hours, shown as 2 hours. 25 hours exceeds 24, so it becomes 1.04 days, shown as 2 days.
		// Negative remaining time shows 0 minutes.
		var minutes = (int)Mathf.CeilToInt((float)remainingTime.TotalMinutes);
		if (minutes <= 60)
		{
			if (minutes < 0)
				minutes = 0;
			// The [FF0000]…[-] pair is an NGUI colour tag that turns just the number red.
			TimeText.text = RemainingTimeName + string.Format("[FF0000]{0}[-]{1}", minutes, MinuteName);
			return;
		}

		var hours = (int)Mathf.CeilToInt((float)remainingTime.TotalHours);
		if (hours <= 24)
		{
			TimeText.text = RemainingTimeName + string.Format("[FF0000]{0}[-]{1}", hours, HourName);
			return;
		}

		var days = (int)Mathf.CeilToInt((float)remainingTime.TotalDays);
		TimeText.text = RemainingTimeName + string.Format("[FF0000]{0}[-]{1}", days, DayName);
		return;
	}

	/// <summary>
	/// SetAnimator toggles the GameObject while the Animator is disabled, so this does not fire a
	/// second time then; later re-enables replay the last trigger.
	/// </summary>
	private void OnEnable()
	{
		if (this.mAnimator.enabled)
		{
			this.mAnimator.SetTrigger(this.mAnimatorName);
		}
	}

	/// <summary>
	/// Centre banners get the full layout with large sprites; side banners get only the title and a
	/// small sprite, with the campaign hidden. The centre branch uses Title, Area, QuestNumber,
	/// Campaign, TimeText and Timelc without null checks, so centre banners need all of them
	/// assigned.
	/// </summary>
	private void SetState(Quest.AbstractAreaData data, Quest.QuestStageButtonState state)
	{
		if (Area != null)
		{
			Area.text = data.ChapterName;
		}

		if (QuestNumber != null)
		{
			QuestNumber.text = this.mQuestNumberName + data.QuestCount;
		}

		if (IsCenter)
		{
			this.SetSprite(data);

			if (string.IsNullOrEmpty(data.ChapterName))
			{
				this.Area.gameObject.SetActive(false);
			}
			else
			{
				this.Area.gameObject.SetActive(true);
				Area.text = data.ChapterName;
			}

			if (data.ChapterNo > 0)
			{
				Title.text = ChaperLeft + data.ChapterNo + ChaperRight + data.AreaName;
			}
			else
			{
				Title.text = data.AreaName;
			}

			QuestNumber.gameObject.SetActive(true);

			if (data.CampaignInfo.GetCategory() == Quest.CampaignCategory.None)
			{
				Campaign.gameObject.SetActive(false);
			}
			else
			{
				Campaign.gameObject.SetActive(true);
				this.Campaign.text = this.GetCampaignText(data);
			}

			if (data.Category == Quest.AreaCategory.Story)
			{
				TimeText.gameObject.SetActive(false);
				this.Timelc.SetActive(false);
			}
			else
			{
				TimeText.gameObject.SetActive(true);
				this.Timelc.SetActive(true);
			}
		}
		else
		{
			this.Title.text = data.AreaName;
			SetSprite(data, true);
			if (this.Campaign != null)
			{
				this.Campaign.gameObject.SetActive(false);
			}
		}

		// The Animator stays off unless SetAnimator runs below, so banners that are neither raid
		// nor new end with no animation.
		mAnimator.enabled = false;

		if (state == Quest.QuestStageButtonState.Defense)
		{
			this.Raid.SetActive(true);
			SetAnimator("Raid");
		}
		else
		{
			this.Raid.SetActive(false);
		}

		// Defense entries never show clear or new badges.
		if (data is DefenseAreaData)
		{
			this.Clear.SetActive(false);
			this.New.SetActive(false);
		}
		else
		{
			// Cleared means every quest is cleared, e.g. 5 of 5; the new badge shows only on areas
			// that are not cleared.
			var clear = data.ClearedQuestCount == data.QuestCount;
			var isNew = !clear && (data.IsNew);

			this.Clear.SetActive(clear);
			this.New.SetActive(isNew);

			if (isNew)
			{
				SetAnimator("New");
			}
		}
	}

	/// <summary>
	/// Story areas in WorldID 2 use their own sprite set. Small banners use one sprite for both
	/// normal and pressed. Categories outside the three cases leave the sprite names empty.
	/// </summary>
	private void SetSprite(Quest.AbstractAreaData data, bool small = false)
	{
		string normal = string.Empty;
		string pressed = string.Empty;

		switch (data.Category)
		{
			case Quest.AreaCategory.Story:
				var areaData = data as AreaData;
				if (areaData.WorldID == 2)
				{
					if (small == false)
					{
						normal = "button_area_nagoya";
						pressed = "button_area_nagoya_on";
					}
					else
					{
						normal = pressed = "button_area_s_nagoya";
					}
				}
				else
				{
					if (small == false)
					{
						normal = "button_area";
						pressed = "button_area_on";
					}
					else
					{
						normal = pressed = "button_s_area";
					}
				}
				break;
			case Quest.AreaCategory.Event:
				if (small == false)
				{
					normal = "button_area_event";
					pressed = "button_area_event_on";
				}
				else
				{
					normal = pressed = "button_area_s_event";
				}
				break;
			case Quest.AreaCategory.Defense:
				if (small == false)
				{
					normal = "button_area_soudatsusen";
					pressed = "button_area_soudatsusen_on";
				}
				else
				{
					normal = pressed = "button_area_s_soudatsusen";
				}
				break;
		}

		mSprite.spriteName = normal;
		mButton.normalSprite = normal;
		mButton.pressedSprite = pressed;
		// Hover and disabled reuse the normal sprite, so only a press changes the look.
		mButton.hoverSprite = normal;
		mButton.disabledSprite = normal;
	}

	/// <summary>
	/// Disabling the Animator, toggling the GameObject off and on, then re-enabling it makes the
	/// Animator start from its default state before the trigger is set.
	/// </summary>
	private void SetAnimator(string name)
	{
		mAnimator.enabled = false;

		this.gameObject.SetActive(false);
		this.gameObject.SetActive(true);
		mAnimator.enabled = true;
		this.mAnimatorName = name;
		mAnimator.SetTrigger(mAnimatorName);
	}
}
