/*
 * Drives one banner in the ranking list. An Init overload per source (current ranking, past
 * ranking, PvP) fills its id, term label and texture, and OnClick forwards the stored values to
 * RankingSelectScene.OnTapBanner. Textures come from the scene context's preloaded assets, keyed
 * by the same GetBannerFullPath result used in PreLoad.
 */
using System;
using UnityEngine;
using Data.Gen;
using WebAPI.Gen;

public class RankingSelectBanner : MonoBehaviour
{
	const string TERM_FORMAT = @"yyyy/M/d H:mm";

	[SerializeField] UITexture background;
	[SerializeField] UILabel term;
	[SerializeField] UILabel caption;

	RankingSelectScene scene;

	string id;
	string lastId;
	int type;
	int category;
	bool isPvp;
	bool isOpen;
	DateTime endDate;

	/// <summary>
	/// Stays true unless a current ranking or current PvP starts after the context's currentTime. A
	/// banner that has not started ignores taps.
	/// </summary>
	bool isStart = true;

	public void Init(RankingSelectScene scene, string id, GetRankingList.GetRankingListResponse.NowRankingListNode list)
	{
		this.scene = scene;
		this.id = id;
		this.lastId = list.last_uuid;
		this.type = list.ranking_type;
		this.isPvp = false;
		this.isOpen = true;
		this.isStart = list.start_date <= scene.Context.currentTime;

		SetTerm(list.start_date, list.end_date);
		SetBanner(RankingSelectScene.GetBannerFullPath(list.banner_img, isStart));
	}

	public void Init(RankingSelectScene scene, string id, GetRankingList.GetRankingListResponse.LastRankingListNode list)
	{
		this.scene = scene;
		this.id = id;
		this.type = list.ranking_type;
		this.isPvp = false;
		this.isOpen = true;

		SetTerm(list.start_date, list.end_date);
		SetBanner(RankingSelectScene.GetBannerFullPath(list.banner_img, true, true));
	}

	public void Init(RankingSelectScene scene, string name, bool isNow, GetRankingList.GetRankingListResponse.Pvp list)
	{
		this.scene = scene;
		this.id = list.pvp_id.ToString();
		if (isNow)
		{
			// Only a current PvP gets a lastId. Past PvP and past rankings leave it null, which
			// OnTapBanner turns into an empty string.
			this.lastId = "nowpvp";
		}
		this.isPvp = true;
		// PvP banners start closed, so OnClick asks checkIsOpen. The other two Init overloads set
		// isOpen, so those banners skip the check.
		this.isOpen = false;
		this.endDate = list.end_date;

		SetName(name);

		if (isNow)
		{
			isStart = list.start_date <= scene.Context.currentTime;

			SetTerm(list.start_date, list.end_date);
			SetBanner(RankingSelectScene.GetBannerFullPath(list.banner_img, isStart));
		}
		else
		{
			SetTerm(list.start_date, list.end_date);
			SetBanner(RankingSelectScene.GetBannerFullPath(list.banner_img, true, true));
		}
	}

	void SetTerm(DateTime start, DateTime end)
	{
		term.text = start.ToString(TERM_FORMAT) + "～" + end.ToString(TERM_FORMAT);
	}

	[Obsolete]
	void SetNumber(int number)
	{
		this.caption.text = string.Format(caption.text, number);
		this.caption.gameObject.SetActive(true);
	}

	void SetName(string name)
	{
		this.caption.text = name;
		this.caption.gameObject.SetActive(true);
	}

	void SetBanner(string path)
	{
		// A null or empty path skips the texture and leaves the prefab's background in place.
		if (string.IsNullOrEmpty(path))
		{
			return;
		}

		background.mainTexture = scene.Context.assets.Get(path) as Texture;
	}

	public void OnClick()
	{
		if (!this.isStart)
		{
			return;
		}
		SoundManager.Play(SoundID.SE_0002);
		scene.OnTapBanner(this.id, this.lastId, this.type, this.isPvp, this.isOpen || checkIsOpen());
	}

	/// <summary>
	/// The banner is hidden from endDate minus the OPEN period up to endDate plus the CALC period,
	/// both read as seconds. With an end of 12:00, OPEN 3600 and CALC 1800, taps before 11:00 or
	/// after 12:30 open the ranking. Taps in between show the hidden message.
	/// </summary>
	private bool checkIsOpen()
	{
		TimeSpan term = TimeSpan.FromSeconds(double.Parse(MasterData.Get<MstPvPSettingParam>("PVP_RANKING_INVISIBLE_PERIOD_OPEN").mpsp_value));
		if (WebAPI.Time.Now < this.endDate - term)
		{
			return true;
		}

		// ranking 非表示期間が終わったら公開
		TimeSpan safePeriod = TimeSpan.FromSeconds(double.Parse(MasterData.Get<MstPvPSettingParam>("PVP_RANKING_INVISIBLE_PERIOD_CALC").mpsp_value));
		if (this.endDate + safePeriod < WebAPI.Time.Now)
		{
			return true;
		}

		return false;
	}
}
