/*
 * Shows the PvP ranking of one event, one league and one page at a time. The context holds the
 * state: PreLoad fills it, and LoadRankingList replaces the page, leagueIndex and offset together.
 * Load runs that routine behind the loading indicator, then rebuilds the list and the page buttons
 * from the context. OpenDetail opens a card's details and hides two of its icons once that screen
 * appears.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// PvP ranking of one event, a league at a time: the league selector switches the league, and the
/// list pages through it RANKING_LIST_MAX entries at a time.
/// </summary>
public class RankingPvpScene : MonoBehaviour, IScene, IScene<RankingPvpSceneContext>
{
	/// <summary>
	/// The page size: LoadRankingList asks for this many entries, and Prev steps back by it.
	/// </summary>
	public const int RANKING_LIST_MAX = 100;

	RankingPvpSceneContext mContext;
	[SerializeField] UILabel titleLabel;
	[SerializeField] RankingLeagueScrollView leagueScrollView;
	[SerializeField] RankingPvpListView listView;
	[SerializeField] UIButton prevButton;
	[SerializeField] UIButton nextButton;

	/// <summary>
	/// Read from prevButton in Init, before UpdatePageButtons first runs; both page buttons are
	/// given these sprites.
	/// </summary>
	string pageButtonNormalSprite;
	string pageButtonPressedSprite;

	/// <summary>
	/// Taps still reach a disabled page button; these flags pick between SE_0002 with a load and
	/// SE_0007 with nothing else.
	/// </summary>
	bool isPrevButtonEnabled;
	bool isNextButtonEnabled;

	public RankingPvpSceneContext Context { get { return mContext; } }

	public void SetContext(RankingPvpSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		var rankingData = mContext.getPvpRankingDataResponse;
		titleLabel.text = rankingData.pvp_title1;

		leagueScrollView.Init(mContext.leagueIndex, mContext.leagueKeys.Count, OnChangeLeague);
		// The selector's buttons run left to right, as the league keys do.
		for (int i = 0; i < mContext.leagueKeys.Count; ++i)
		{
			// Each league label sits under the parent of the i-th collider, so the selector needs
			// at least leagueKeys.Count colliders.
			var label = leagueScrollView.boxColliders[i].transform.parent.GetComponentInChildren<UILabel>();
			label.text = rankingData.league_list[mContext.leagueKeys[i]].league_name;
		}

		listView.Init(this);
		pageButtonNormalSprite = prevButton.normalSprite;
		pageButtonPressedSprite = prevButton.pressedSprite;
		UpdatePageButtons();

		CommonUI.BackButton.AddCallback(OnTapBack);
		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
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

	public void OnClickPrev()
	{
		if (!this.isPrevButtonEnabled)
		{
			SoundManager.Play(SoundID.SE_0007);
			return;
		}
		SoundManager.Play(SoundID.SE_0002);
		// Clamped at the top: offset 150 goes to 50, and offset 50 goes to 0.
		Load(mContext.leagueIndex, Mathf.Max(0, mContext.offset - RANKING_LIST_MAX));
	}

	public void OnClickNext()
	{
		if (!this.isNextButtonEnabled)
		{
			SoundManager.Play(SoundID.SE_0007);
			return;
		}
		SoundManager.Play(SoundID.SE_0002);
		// The next page starts right after the entries actually shown. A short page also counts,
		// not RANKING_LIST_MAX.
		Load(mContext.leagueIndex, mContext.offset + mContext.getPvpRankingDataListResponse.ranking_info.Count);
	}

	/// <summary>
	/// A league chosen in the selector is shown from its top.
	/// </summary>
	void OnChangeLeague(int index)
	{
		Load(index, 0);
	}

	void Load(int leagueIndex, int offset)
	{
		CommonUI.WaitWithIndicator(mContext.LoadRankingList(leagueIndex, offset), () =>
		{
			// This runs once LoadRankingList has finished, so the list and buttons read the new
			// page from the context.
			listView.Reload();
			UpdatePageButtons();
		});
	}

	void UpdatePageButtons()
	{
		this.isPrevButtonEnabled = mContext.offset > 0;
		// Next is enabled while entries remain after the shown ones.
		this.isNextButtonEnabled = mContext.offset + mContext.getPvpRankingDataListResponse.ranking_info.Count < mContext.getPvpRankingDataListResponse.join_count;
		RankingScene.SetEnabledButton(this.prevButton, this.isPrevButtonEnabled, pageButtonNormalSprite, pageButtonPressedSprite);
		RankingScene.SetEnabledButton(this.nextButton, this.isNextButtonEnabled, pageButtonNormalSprite, pageButtonPressedSprite);
	}

	public void OpenDetail(Data.Player.Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(card);
		StartCoroutine(DiableDetailButtons());
	}

	private IEnumerator DiableDetailButtons()
	{
		// Searched for every frame until the detail screen exists. Then its Voice and View icons
		// are hidden and the routine ends.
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

	/// <summary>
	/// Rows use the same bars as the score ranking.
	/// </summary>
	public static string GetRankingSpriteName(int rank, bool isPlayer)
	{
		return RankingScene.GetRankingSpriteName(rank, isPlayer);
	}

	GameObject IScene.gameObject { get { return gameObject; } }
}
