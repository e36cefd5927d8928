/*
 * Shows one page of a ranking, at most RANKING_LIST_MAX entries, and pages through it. The page
 * lives in the context's getRankingInfoResponse together with startIndex and rankingCount. Every
 * page change (prev, next, the player's own rank, or the range picker calling Reload) goes through
 * SendGetRankingInfo. That method replaces the response, reloads leader-card icons, and only then
 * updates the indices, the list view and the page buttons. Static helpers build labels, sprite
 * names and the reward URL.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Data.Gen;
using WebAPI.Gen;

public class RankingScene : MonoBehaviour, IScene, IScene<RankingSceneContext>
{
	public const int RANKING_LIST_MAX = 100;
	public const int RANKING_SELECT_RANGE = 1000;

	RankingSceneContext mContext;
	[SerializeField] UILabel titleLabel;
	[SerializeField] RankingListView listView;
	[SerializeField] RankingRankSelectDialog selectDialogPrefab;
	[SerializeField] UILabel selectButtonLabel;
	[SerializeField] UIButton prevButton;
	[SerializeField] UIButton nextButton;

	RankingRankSelectDialog selectDialog;

	/// <summary>
	/// startIndex is the 1-based rank of the first row shown; rankingCount is how many rows the
	/// current response holds.
	/// </summary>
	int startIndex = 1;
	int rankingCount;

	string pageButtonNormalSprite;
	string pageButtonPressedSprite;

	bool isPrevButtonEnabled;
	bool isNextButtonEnabled;

	static readonly int MAX_DAYS_DISPLAY = 60;

	public RankingSceneContext Context { get { return mContext; } }

	public void SetContext(RankingSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		this.startIndex = 1;
		rankingCount = mContext.getRankingInfoResponse.ranking_info.Count();

		listView.Init(this);
		// The prev button's own sprites are captured before UpdatePageButtons runs, because
		// SetEnabledButton overwrites normalSprite and pressedSprite with the disabled sprite.
		// Both page buttons are restored from these two values.
		pageButtonNormalSprite = prevButton.normalSprite;
		pageButtonPressedSprite = prevButton.pressedSprite;
		UpdatePageButtons();

		titleLabel.text = mContext.getRankingInfoResponse.ranking_basic_data.name;

		CommonUI.BackButton.AddCallback(OnTapBack);
		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		// Releases the icons loaded by the context's PreLoad or by the latest ReloadThumnail.
		mContext.assets.Dispose();
		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);

		GoBack();
	}

	public void GoBack()
	{
		var context = new RankingSelectSceneContext();
		context.fromPVP = mContext.fromPVP;
		SceneManager.ChangeScene<RankingSelectSceneContext>("RankingSelectScene", context);
	}

	public void OnClickReward()
	{
		Debug.Log("OnClickReward()");
		SoundManager.Play(SoundID.SE_0002);
		WebViewScene.Open(GetRewardUrl(mContext.getRankingInfoResponse.ranking_basic_data));
	}

	public void OnClickSelect()
	{
		SoundManager.Play(SoundID.SE_0002);
		selectDialog = CommonUI.OpenDialog(selectDialogPrefab.gameObject).GetComponent<RankingRankSelectDialog>();
		selectDialog.Init(this);
	}

	public void OnClickSelectPlayer()
	{
		SoundManager.Play(SoundID.SE_0002);
		// A user_index of 0 maps to rank 1, and any user_index below 0 is clamped to rank 1 as
		// well.
		int playerRank = Mathf.Max(1, mContext.getRankingInfoResponse.user_index + 1);
		StartCoroutine(SendGetRankingInfo(playerRank));
	}

	public void Reload(int start, int count)
	{
		selectDialog.Close();
		StartCoroutine(SendGetRankingInfo(start));
	}

	void UpdateListView()
	{
		listView.Reload();
		UpdatePageButtons();
	}

	IEnumerator ReloadThumnail()
	{
		// The previous page's loader is disposed before a new one replaces it, so only the current
		// page's icons stay loaded.
		if (mContext.assets != null)
		{
			mContext.assets.Dispose();
		}
		mContext.assets = new AssetLoader();
		mContext.assets.Add(GetIconPaths(mContext.getRankingInfoResponse).ToArray());
		mContext.assets.Load();
		while (!mContext.assets.isDone)
		{
			yield return null;
		}
	}

	public static List<string> GetIconPaths(GetRankingInfo.GetRankingInfoResponse response)
	{
		// Leader card ids go through a set, so a card led by many rows is loaded once. Paths come
		// out in set order, not rank order.
		var idSet = new HashSet<int>();
		foreach (GetRankingInfo.GetRankingInfoResponse.RankingInfo rankingInfo in response.ranking_info)
		{		
			idSet.Add(rankingInfo.leader_card_id);
		}
		var pathList = new List<string>();
		foreach (int id in idSet)
		{
			pathList.Add(MasterData.Get<MstCardInfo>(id.ToString()).GetIconPath());
		}
		return pathList;
	}

	public void OnClickPrev()
	{
		Debug.Log("OnClickPrev()");
		if (!this.isPrevButtonEnabled)
		{
			SoundManager.Play(SoundID.SE_0007);
			return;
		}
		SoundManager.Play(SoundID.SE_0002);
		// Steps back a full page but never past rank 1: from startIndex 51 the request starts at
		// 1.
		int start = Mathf.Max(1, startIndex - RANKING_LIST_MAX);
		StartCoroutine(SendGetRankingInfo(start));
	}

	public void OnClickNext()
	{
		Debug.Log("OnClickNext()");
		if (!this.isNextButtonEnabled)
		{
			SoundManager.Play(SoundID.SE_0007);
			return;
		}
		SoundManager.Play(SoundID.SE_0002);
		// The next page starts right after the rows shown: startIndex 101 with 100 rows asks from
		// 201.
		int start = startIndex + rankingCount;
		StartCoroutine(SendGetRankingInfo(start));
	}

	void UpdatePageButtons()
	{
		this.isPrevButtonEnabled = this.startIndex > 1;
		// Next stays enabled while the last shown rank is below join_count. Start 1 with 100 rows
		// and 250 joined gives 100 < 250, so it is enabled; start 201 with 50 rows gives 250, so
		// it is disabled.
		this.isNextButtonEnabled = this.startIndex + this.rankingCount - 1 < this.Context.getRankingInfoResponse.join_count;
		SetEnabledButton(this.prevButton, this.isPrevButtonEnabled, pageButtonNormalSprite, pageButtonPressedSprite);
		SetEnabledButton(this.nextButton, this.isNextButtonEnabled, pageButtonNormalSprite, pageButtonPressedSprite);
	}

	public void OpenDetail(Data.Player.Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(card);
		StartCoroutine(DiableDetailButtons());
	}

	private IEnumerator DiableDetailButtons()
	{
		// Polls each frame until the detail scene opened by OpenDetail exists, then hides its
		// Voice and View icons and stops.
		while (true)
		{
			var detail = UnityEngine.Object.FindObjectOfType<CharacterDetailScene>();
			if (detail == null)
			{
				yield return null;
				continue;
			}
			detail.transform.FindChild("UI Root/Icons/Voice").gameObject.SetActive(false);
			detail.transform.FindChild("UI Root/Icons/View").gameObject.SetActive(false);
			yield break;
		}
	}

	IEnumerator SendGetRankingInfo(int start)
	{
		using (CommonUI.ShowLoadingIndicator())
		{
			// Requests ranks start through start+99. On error the handler runs and startIndex,
			// rankingCount and the list keep the previous page. Leaving through yield break still
			// disposes the loading indicator.
			var gen = new WebAPI.Gen.GetRankingInfo(mContext.id, start, start + RANKING_LIST_MAX - 1, mContext.lastId);
			gen.Call();
			while (!gen.isDone)
			{
				yield return null;
			}
			if (gen.error != null)
			{
				Debug.Log("[ERROR]" + gen.error);
				SceneManager.ErrorHandler(gen.error);
				yield break;
			}
			mContext.getRankingInfoResponse = gen.result;
			yield return StartCoroutine(ReloadThumnail());

			// Indices and the list are updated only after the icon loader reports done, so the
			// rebuilt rows find their textures loaded.
			startIndex = start;
			rankingCount = mContext.getRankingInfoResponse.ranking_info.Count();

			UpdateListView();
		}
	}

	public static string GetRankingSpriteName(int rank, bool isPlayer)
	{
		string sprite = "ranking_list";
		if (isPlayer)
		{
			sprite += "_player";
		}
		else
		{
			sprite += "_red";
		}
		return sprite;
	}

	public static string GetSelectLabel(int start, int count)
	{
		return start + "位～";
	}

	public static string GetLastLoginText(DateTime lastLoginDateTime)
	{
		TimeSpan span = WebAPI.Time.Now - lastLoginDateTime;
		// Hours round up. At 30 hours, 30 > 24, so the day count is used, which rounds up to 2.
		// Anything over 60 days gets the fixed MAX_DAYS_DISPLAY text.
		int hours = Mathf.CeilToInt((float)span.TotalHours);
		if (hours <= 24)
		{
			return hours + "時間前";
		}
		int days = Mathf.CeilToInt((float)span.TotalDays);
		if (days <= MAX_DAYS_DISPLAY)
		{
			return days + "日前";
		}
		return MAX_DAYS_DISPLAY + "日以上前";
	}

	public static string GetRewardUrl(GetRankingInfo.GetRankingInfoResponse.RankingBasicData data)
	{
		var category = data.category;
		var rankingId = data.ranking_id.ToString();
		// Category 1 replaces %yyyymm with the start month and %id with the ranking id in the
		// setting value. Any category other than 1 or 2 leaves the path empty, so the URL is the
		// storage server path alone.
		var rewardPath = string.Empty;
		if (category == 2)  // defense
		{
			rewardPath = MasterData.Get<MstSettingParams>("DEFENSE_RANKING_REWARD").sp_value;
		}
		else if (category == 1)  // event
		{
			rewardPath = MasterData.Get<MstSettingParams>("EVENT_RANKING_REWARD").sp_value;
			rewardPath = Regex.Replace(rewardPath, @"\%yyyymm", data.start_date.ToString("yyyyMM"));
			rewardPath = Regex.Replace(rewardPath, @"\%id", rankingId);
		}
		var rewardUrl = WebAPI.WebAPIConf.StorageServerPath + rewardPath;
		return rewardUrl;
	}

	public static void SetEnabledButton(UIButton button, bool b, string normalSprite, string pressedSprite)
	{
		// A disabled button gets disabledColor and its disabled sprite for both the normal and
		// pressed states. Every child widget, including inactive ones, gets the same tint.
		button.GetComponent<UIWidget>().color = (!b) ? button.disabledColor : Color.white;
		button.normalSprite = (!b) ? button.disabledSprite : normalSprite;
		button.pressedSprite = (!b) ? button.disabledSprite : pressedSprite;
		foreach (UIWidget uiWidget in button.GetComponentsInChildren<UIWidget>(true))
		{
			uiWidget.color = ((!b) ? button.disabledColor : Color.white);
		}
	}

	public static string GetCardLevelLabel(int level, int max, uint limit)
	{
		// The limit check comes first, so a level equal to limit shows the red MAX tag even when
		// it is below max. Otherwise levels below max are plain, and the rest are wrapped in NGUI
		// yellow color markup.
		if (level == limit) {
			return "[ff0000]Lv.MAX[-]";
		}
		var levelStr = String.Format("Lv.{0}", level);
		if (level < max) {
			return levelStr;
		}
		return "[ffff00]" + levelStr + "[-]";
	}

	public static string GetRankingUnit(int type)
	{
		// Types 2 and 3 have their own unit strings; every other type falls back to "pt".
		switch (type)
		{
		case 2:
			return "体";
		case 3:
			return "m";
		default:
			return "pt";
		}
	}

	GameObject IScene.gameObject { get { return gameObject; } }
}
