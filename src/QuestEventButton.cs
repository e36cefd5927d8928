/*
 * Owns the quest menu's three area wheels (story world 1, event, and story world 2, called Nagoya)
 * and the tab buttons that switch between them. OnInit runs once the scene context holds the area
 * list. It builds a defense lookup keyed by chapter ID and the three filtered lists, feeds the
 * wheels and map, picks the starting tab and area, and wires the tab clicks. QuestAreaBanner
 * queries GetDefenseAreaData and GetTime and calls OnSelectArea on click. OnSelectArea fetches the
 * user's quest list in a coroutine and passes the response to the stage list. After the first
 * successful fetch, pinTime freezes the time that banners use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using WebAPI.Gen;
using UniLinq;

public class QuestEventButton : MonoBehaviour
{
	[System.Serializable]
	struct Info
	{
		public QuestScrollWheel scrollWheel;
	}

	[SerializeField]
	QuestMap Map;
	[SerializeField]
	QuestScene Scene;
	[SerializeField]
	QuestVampireMakie VampireMakie;
	[SerializeField]
	GameObject RankingButton;
	[SerializeField]
	GameObject MessageDialogPrefab;
	[SerializeField]
	QuestNotice Notice;
	[SerializeField]
	QuestTutorialController QuestTutorialController;
	[SerializeField]
	QuestScrollWheel StoryQuestWheel;
	[SerializeField]
	QuestScrollWheel EventQuestWheel;
	[SerializeField]
	QuestScrollWheel NagoyaQuestWheel;

	[SerializeField]
	UIButton StoryButton;
	[SerializeField]
	UIButton EventButton;
	[SerializeField]
	UIButton NagoyaButton;

	Quest.MenuCategory mCategory;

	/// <summary>
	/// Null until a quest list loads successfully; from then on GetTime returns that moment, so
	/// banner states stop following the clock.
	/// </summary>
	public DateTime? pinTime;

	/// <summary>
	/// Filled only in OnInit, so GetDefenseAreaData needs OnInit to have run first.
	/// </summary>
	Dictionary<int, Quest.DefenseAreaData> mDefenseAreaDataTable;

	List<Quest.AreaData> storyAreaList;

	List<Quest.AreaData> eventAreaList;

	List<Quest.AreaData> nagoyaAreaList;

	public DateTime GetTime()
	{
		return this.pinTime == null ? WebAPI.Time.Now : this.pinTime.Value;
	}

	/// <summary>
	/// An area and its defense counterpart are linked only by sharing ChapterID.
	/// </summary>
	public Quest.DefenseAreaData GetDefenseAreaData(Quest.AreaData data)
	{
		if (this.mDefenseAreaDataTable.ContainsKey(data.ChapterID))
		{
			return this.mDefenseAreaDataTable[data.ChapterID];
		}
		return null;
	}

	public Quest.MenuCategory category
	{
		get { return this.mCategory; }
	}

	public QuestTutorialController questTutorialController
	{
		get { return this.QuestTutorialController; }
	}

	/// <summary>
	/// Returns null for any category other than the three handled; callers use the result directly.
	/// </summary>
	public QuestScrollWheel GetScrollWheel(Quest.MenuCategory category)
	{
		Quest.MenuCategory cat = category;
		switch (cat)
		{
			case Quest.MenuCategory.Story:
				return this.StoryQuestWheel;

			case Quest.MenuCategory.Event:
				return this.EventQuestWheel;

			case Quest.MenuCategory.Nagoya:
				return this.NagoyaQuestWheel;

		}

		return null;
	}

	public QuestScrollWheel GetActiveWheel()
	{
		return this.GetScrollWheel(mCategory);
	}

	/// <summary>
	/// The wheels stay hidden until OnInit shows them and gives them data.
	/// </summary>
	void Start()
	{
		this.StoryQuestWheel.gameObject.SetActive(false);
		this.EventQuestWheel.gameObject.SetActive(false);
		this.NagoyaQuestWheel.gameObject.SetActive(false);
	}

	public void OnInit()
	{
		this.StoryQuestWheel.gameObject.SetActive(true);
		this.EventQuestWheel.gameObject.SetActive(true);
		this.NagoyaQuestWheel.gameObject.SetActive(true);

		EventDelegate.Set(this.StoryButton.onClick, () =>
		{
			this.SetCategory(Quest.MenuCategory.Story);
		});
		EventDelegate.Set(this.EventButton.onClick, () =>
		{
			this.SetCategory(Quest.MenuCategory.Event);
		});
		EventDelegate.Set(this.NagoyaButton.onClick, () =>
		{
			this.SetCategory(Quest.MenuCategory.Nagoya);
		});

		// ToDictionary throws if two defense entries share a ChapterID.
		this.mDefenseAreaDataTable = this.Scene.context.AreaDataList.Select(x => x as Quest.DefenseAreaData).Where(x => x != null).ToDictionary(x => x.ChapterID, x => x);

		// Story is world 1, Nagoya is story in world 2, and event areas are kept only inside their
		// open window (both ends inclusive), highest AreaType first.
		this.storyAreaList = this.Scene.context.AreaDataList.OfType<Quest.AreaData>().Where(x => x.Category == Quest.AreaCategory.Story && x.WorldID == 1).ToList();

		this.eventAreaList = this.Scene.context.AreaDataList.OfType<Quest.AreaData>().Where(x => x.Category == Quest.AreaCategory.Event  && x.OpenTime <= WebAPI.Time.Now && WebAPI.Time.Now <= x.CloseTime).OrderByDescending(x => x.AreaType).ToList();
		this.nagoyaAreaList = this.Scene.context.AreaDataList.OfType<Quest.AreaData>().Where(x => x.Category == Quest.AreaCategory.Story && x.WorldID == 2).ToList();

		this.StoryQuestWheel.Category = Quest.MenuCategory.Story;
		this.StoryQuestWheel.Init(this.storyAreaList.ToArray());
		this.EventQuestWheel.Category = Quest.MenuCategory.Event;
		this.EventQuestWheel.Init(this.eventAreaList.ToArray());
		this.NagoyaQuestWheel.Category = Quest.MenuCategory.Nagoya;
		this.NagoyaQuestWheel.Init(this.nagoyaAreaList.ToArray());

		foreach (var data in this.storyAreaList)
		{
			// Map parts are indexed by chapter number minus one, so chapter 1 maps to part 0;
			// chapters with no part are skipped.
			var part = this.Map.parts.ElementAtOrDefault<QuestMapParts>(data.ChapterNo - 1);
			if (part == null)
				continue;
			
			part.SetData(data);
		}

		this.Map.SetOpenQuestNumber(this.storyAreaList.Max(x => x.ChapterNo));

		// The presence of any defense entry picks the greeting voice and turns on the footer
		// alert.
		var isDefense = this.Scene.context.AreaDataList.Any(x => x is Quest.DefenseAreaData);

		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			if (isDefense)
				SoundManager.Play(SystemVoiceID.v_007_004_001, true, 1);
			else
				SoundManager.Play(SystemVoiceID.v_006_004_001, true, 1);
		}

		CommonUI.Instance.Footer.SetDefenseAlert(isDefense);

		// The starting area is FirstViewAreaID, unless Direction.NewArea is set and Nagoya areas
		// exist, in which case it is the last Nagoya area. Its tab comes from list membership:
		// event first, then Nagoya, otherwise Story. An area found by ID but in no list, such as
		// an event outside its window, therefore falls back to Story.
		var selectAreaData = this.Scene.context.AreaDataList.OfType<Quest.AreaData>().FirstOrDefault(x => x.AreaID == this.Scene.context.FirstViewAreaID);
		if (this.Scene.context.Direction.NewArea && this.nagoyaAreaList.Count > 0)
			selectAreaData = this.nagoyaAreaList.Last();
		
		if (selectAreaData != null)
		{
			var cateogry = this.eventAreaList.Contains(selectAreaData) 
				? Quest.MenuCategory.Event : this.nagoyaAreaList.Contains(selectAreaData) ? Quest.MenuCategory.Nagoya : Quest.MenuCategory.Story;
			this.Scene.SaveData.Category = cateogry;
			this.Scene.SaveData.SetAreaID(cateogry, selectAreaData.AreaID);
		}

		// A saved tab whose list is empty falls back to Story.
		if (this.Scene.SaveData.Category == Quest.MenuCategory.Event && this.eventAreaList.Count == 0)
		{
			this.Scene.SaveData.Category = Quest.MenuCategory.Story;
		}
		else if (this.Scene.SaveData.Category == Quest.MenuCategory.Nagoya && this.nagoyaAreaList.Count == 0)
		{
			this.Scene.SaveData.Category = Quest.MenuCategory.Story;
		}

		// なごやがあるか
		if (this.nagoyaAreaList.Count == 0)
		{
			// With the UIButton disabled, its onClick no longer fires, so a separate
			// UIEventTrigger shows the lock dialog instead. The UI lock is released through the
			// dialog's close callback.
			this.NagoyaButton.enabled = false;
			this.NagoyaButton.GetComponent<UISprite>().spriteName = "nagoyaquest_button_off";
			UIEventTrigger trigger = this.NagoyaButton.gameObject.AddComponent<UIEventTrigger>();
			EventDelegate.Set(trigger.onClick, () =>
			{
				SoundManager.Play(SoundID.SE_0002);
				var uiLock = CommonUI.UILock();
				// クリックした時にシナリオロック中の処理をデフォルトで置いてあげる
				GameObject go = CommonUI.OpenDialog(this.MessageDialogPrefab.gameObject,()=>uiLock.Dispose());
				var dialog = go.GetComponent<MessageDialog>();
				go.GetComponent<MessageDialog>().ModalCover.gameObject.SetActive(true);
				dialog.SetMessage("シナリオロック中", "「名古屋決戦編」シナリオは、[FF0000]ストーリークエスト「新宿防衛編」の第１２章（難易度：通常）をクリア[-]することでアンロックされます。");
				dialog.AddButton("OK", ()=>dialog.Close());
			});
		}

		this.StoryQuestWheel.SetIsDraw(true);
		this.EventQuestWheel.SetIsDraw(false);
		this.NagoyaQuestWheel.SetIsDraw(false);

		this.VampireMakie.SetGray(!this.Scene.context.IsEnableVampireCall);

		var background = FindObjectOfType<QuestBackground>();
		if (background != null)
		{
			background.OnClickEvent(Quest.MenuCategory.Story);
		}

		// isInit suppresses the tab sound for this first selection.
		this.SetCategory(this.Scene.SaveData.Category, true);
		// FindIndex gives -1 when the saved area is not in that list.
		this.StoryQuestWheel.InitTarget(this.storyAreaList.FindIndex(x => x.AreaID == this.Scene.SaveData.GetAreaID(Quest.MenuCategory.Story)));

		this.EventQuestWheel.InitTarget(this.eventAreaList.FindIndex(x => x.AreaID == this.Scene.SaveData.GetAreaID(Quest.MenuCategory.Event)));

		this.NagoyaQuestWheel.InitTarget(this.nagoyaAreaList.FindIndex(x => x.AreaID == this.Scene.SaveData.GetAreaID(Quest.MenuCategory.Nagoya)));

		this.Notice.Init();
	}

	/// <summary>
	/// The current tab's button is disabled and held pressed, and the event and Nagoya tabs are
	/// also disabled while their lists are empty. Any category other than Story or Event falls into
	/// the Nagoya branch.
	/// </summary>
	void SetCategory(Quest.MenuCategory category, bool isInit = false)
	{
		this.OnCategoryChange(category, isInit);

		this.StoryButton.enabled = category != Quest.MenuCategory.Story;
		this.EventButton.enabled = category != Quest.MenuCategory.Event && this.eventAreaList.Count > 0 ;
		this.NagoyaButton.enabled = category != Quest.MenuCategory.Nagoya && this.nagoyaAreaList.Count > 0;
		if (category == Quest.MenuCategory.Story)
		{
			this.StoryButton.SetState(UIButtonColor.State.Pressed, true);
		}
		else if (category == Quest.MenuCategory.Event)
		{
			this.EventButton.SetState(UIButtonColor.State.Pressed, true);
		}
		else
		{
			this.NagoyaButton.SetState(UIButtonColor.State.Pressed, true);
		}

		this.VampireMakie.SetGray(!this.Scene.context.IsEnableVampireCall);

		this.VampireMakie.gameObject.SetActive(category == Quest.MenuCategory.Story);

		this.RankingButton.gameObject.SetActive(category == Quest.MenuCategory.Story);

		this.GetScrollWheel(category).MoveTargetNow();
	}

	/// <summary>
	/// The sound still plays when the same tab is chosen again, but the early return skips swapping
	/// wheels and background.
	/// </summary>
	void OnCategoryChange(Quest.MenuCategory category, bool isInit = false)
	{
		if (!isInit)
			SoundManager.Play(SoundID.SE_0015);
		
		if (this.mCategory == category) {
			return;
		}
		var oldWheel = this.GetScrollWheel(this.mCategory);
		oldWheel.SetIsDraw(false);
		this.mCategory = category;
		var newWheel = this.GetScrollWheel(mCategory);
		newWheel.SetIsDraw(true);
		var background = FindObjectOfType<QuestBackground>();
		if (background != null)
		{
			background.OnClickEvent(mCategory);
		}
	}

	public void OnSelectArea(Quest.AbstractAreaData areaData)
	{
		SoundManager.Play(SoundID.SE_0002);
		this.QuestTutorialController.SetNextEvent();
		StartCoroutine(this.LoadUserQuestList(areaData));
	}

	/// <summary>
	/// State 0 is an ordinary area, 1 is a defense area in its defense window, and 2 is any other
	/// defense area. The check uses WebAPI.Time.Now, not GetTime. The using block hides the loading
	/// indicator on every exit, including each yield break.
	/// </summary>
	IEnumerator LoadUserQuestList(Quest.AbstractAreaData areaData)
	{
		using (CommonUI.ShowLoadingIndicator())
		{
			this.StoryQuestWheel.isScroll = false;
			this.EventQuestWheel.isScroll = false;
			this.NagoyaQuestWheel.isScroll = false;

			var defenseData = areaData as Quest.DefenseAreaData;
			int state = 0;
			if (defenseData != null)
			{
				if (defenseData.IsInDefense(WebAPI.Time.Now))
				{
					state = 1;
				}
				else
				{
					state = 2;
				}
			}

			var api = new WebAPI.Gen.GetUserQuestList(areaData.AreaID, state);
			api.Call();
			while (!api.isDone) yield return null;
			var error = api.error;
			if (error != null)
			{
				var codeException = error as WebAPI.WebAPIException;
				if (codeException != null)
				{
					// Error code 90752 gets its own dialog; other codes and non-API errors go to
					// SceneManager.ErrorHandler.
					switch (codeException.ErrorCode)
					{
						//クエスト終了済みの時に出るドコエラー
						case 90752:
							var dialog = CommonUI.OpenDialog(MessageDialogPrefab, null).GetComponent<MessageDialog>();
							dialog.SetMessage(string.Empty, "既にクエストが終了しています。");
							dialog.AddButton("OK", null);
							yield break;
					}
				}

				SceneManager.ErrorHandler(error);
				yield break;
			}
			this.SetInfo(areaData, api.result);
		}
	}

	/// <summary>
	/// Pins the time, scrolls the story wheel to index ChapterNo - 1 (chapter 3 goes to index 2)
	/// only on the story tab with a nonzero chapter, clears touches on all wheels, then builds the
	/// stage list.
	/// </summary>
	void SetInfo(Quest.AbstractAreaData areaData, GetUserQuestList.GetUserQuestListResponse result)
	{
		this.pinTime = WebAPI.Time.Now;

		if (this.mCategory == Quest.MenuCategory.Story && areaData.ChapterNo != 0)
		{
			this.StoryQuestWheel.SetTarget(areaData.ChapterNo - 1);
			this.StoryQuestWheel.MoveTargetNow();
		}

		StoryQuestWheel.ClearTouch();
		EventQuestWheel.ClearTouch();
		NagoyaQuestWheel.ClearTouch();

		Scene.StageList.MakeInfo(areaData, result);
	}
}
