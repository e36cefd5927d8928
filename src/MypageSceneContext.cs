/*
 * Loads everything the my-page scene needs before it opens. When callLoginBonus is set, PreLoad
 * first calls the login update API and turns its title and login bonus data into BonusInfo values,
 * then calls the support bonus API. Next it fetches recent, banner and PvP info and updates the
 * footer defense alert. Finally it loads banner, main-party, background and bonus images into one
 * AssetLoader. Each step waits on isDone and rethrows any error, so the coroutine stops at the
 * first failure.
 */
using System;
using System.Collections;
using System.Linq;
using Data;
using Data.Gen;

using UniRx;

public class MypageSceneContext : ISceneContext {
	public WebAPI.Gen.GetMypageInfo.GetMypageInfoResponse mypageInfoResponse {get; private set;}
	public WebAPI.Gen.LoginFirstUpdate loginUpdateAPI {get; private set;}
	public WebAPI.Gen.GiveSupportBonus supportBonusAPI {get; private set;}
	public AssetLoader assets {get; private set;}
	public BonusInfo TitleBonusInfo {get; private set;}
	public BonusInfo[] LoginBonusInfo {get; private set;}
	/// <summary>
	/// Must be set before PreLoad. When false, both bonus APIs are skipped and TitleBonusInfo,
	/// LoginBonusInfo, loginUpdateAPI and supportBonusAPI stay null.
	/// </summary>
	public bool callLoginBonus = false;

	public IEnumerator PreLoad()
	{
		// ログインボーナス・称号ボーナス取得
		if(this.callLoginBonus)
		{
			this.loginUpdateAPI = new WebAPI.Gen.LoginFirstUpdate();
			this.loginUpdateAPI.checkCrossDateLine = false;
			this.loginUpdateAPI.Call();

			while(!this.loginUpdateAPI.isDone)
			{
				yield return null;
			}

			if(this.loginUpdateAPI.error != null)
			{
				throw this.loginUpdateAPI.error;
			}

			// A category of 0 leaves TitleBonusInfo null.
			if(loginUpdateAPI.result.title_bonus_info.category != 0)
			{
				var data = loginUpdateAPI.result.title_bonus_info;
				this.TitleBonusInfo = new BonusInfo{category=data.category, id=data.id, num=data.num};
			}

			// ログインボーナス
			if(this.loginUpdateAPI.result.login_bonus_info.now_days != 0)
			{
				// Sheet keys are parsed and sorted as integers, so "10" follows "9". A non-numeric
				// key makes int.Parse throw.
				LoginBonusInfo = loginUpdateAPI.result.login_bonus_info.sheat.Keys.OrderBy(x => int.Parse(x)).Select(key => {
					var data = this.loginUpdateAPI.result.login_bonus_info.sheat[key];
					return new BonusInfo{category=data.category, id=data.id, num=data.num};
				}).ToArray();
			}

			this.supportBonusAPI = new WebAPI.Gen.GiveSupportBonus();
			this.supportBonusAPI.checkCrossDateLine = false;
			this.supportBonusAPI.Call();

			while(!this.supportBonusAPI.isDone)
			{
				yield return null;
			}

			if(supportBonusAPI.error != null)
			{
				// An API exception with code 90440 is not rethrown; supportBonusAPI is set to null
				// instead, so readers must null-check it.
				if(supportBonusAPI.error is WebAPI.WebAPIException && (int)((WebAPI.WebAPIException)supportBonusAPI.error).ErrorCode == 90440)
				{
					this.supportBonusAPI = null;
				}
				else
				{
					throw supportBonusAPI.error;
				}
			}
		}

		//-----------------------------
		//     マイページ情報取得
		//-----------------------------
		var getInfo = PlayerDataManager.GetInfo(PlayerDataManager.InfoKey.Recent, PlayerDataManager.InfoKey.Banner, PlayerDataManager.InfoKey.Pvp).ToLazyTask();
		yield return getInfo.Start();
		if (getInfo.Exception != null) {
			throw getInfo.Exception;
		}
		this.mypageInfoResponse = getInfo.Result;

		// Both branches set the alert, so a stale alert is cleared.
		if (this.mypageInfoResponse.mypage_info.recent_info.defense_area_flg) {
			CommonUI.Instance.Footer.SetDefenseAlert(true);
		} else {
			CommonUI.Instance.Footer.SetDefenseAlert(false);
		}


		//----------------
		//    画像読み込み
		//----------------
		this.assets = new AssetLoader();
		this.assets.Add(mypageInfoResponse.mypage_info.banner_list.Values.Select(x => string.Format("{0}{1}", WebAPI.WebAPIConf.StorageServerPath, x.banner_img)).ToArray());
		// Null party slots are skipped. These paths match those MypagePartyView reads through
		// GetMypageImagePath.
		this.assets.Add(PlayerData.Status.GetMainParty().GetMembers().Where(x => x != null).Select(x => x.GetInfo().GetMypageImagePath()).ToArray());
		this.assets.Add(this.GetMypageBackgroundPath());

		if(callLoginBonus)
		{
			// ログインボーナス・称号ボーナス画像
			if (this.LoginBonusInfo != null) foreach(var info in this.LoginBonusInfo)
			{
				var path = info.GetImagePath();
				// Categories with no image case give an empty path and are not queued.
				if(!string.IsNullOrEmpty(path))
				{
					this.assets.Add(path);
				}
			}

			if(this.TitleBonusInfo != null)
			{
				var path = this.TitleBonusInfo.GetImagePath();
				if(!string.IsNullOrEmpty(path))
				{
					this.assets.Add(path);
				}
			}
		}
		this.assets.Load();

		while(!this.assets.isDone)
		{
			yield return null;
		}

		if(this.assets.error != null)
		{
			throw this.assets.error;
		}
	}

	public string GetMypageBackgroundPath()
	{
		// The file name comes from the MYPAGE_BACKGROUND setting's sp_value under the Mypage
		// folder.
		var master = MasterData.Get<MstSettingParams>("MYPAGE_BACKGROUND");
		return string.Format("Mypage/{0}", master.sp_value);
	}

	/// <summary>
	/// A reward given by category, id and count. Card or item master data is looked up on the first
	/// call to any getter and then kept.
	/// </summary>
	public class BonusInfo
	{
		public int category;
		public int id;
		public int num;

		public MstCardInfo cardInfo{get; private set;}
		public MstItem item{get; private set;}

		void GetData()
		{
			// Only CARD and ITEM need master records, keyed by id as a string. Each is fetched
			// only while still null.
			if(this.category == (int)LIMIT_SHOP_ITEM_TYPE.CARD && this.cardInfo == null) this.cardInfo = MasterData.Get<MstCardInfo>(id.ToString());
			else if(this.category == (int)LIMIT_SHOP_ITEM_TYPE.ITEM && this.item == null) this.item = MasterData.Get<MstItem>(id.ToString());
		}

		public string GetImagePath()
		{
			GetData();

			switch(this.category)
			{
			case (int)LIMIT_SHOP_ITEM_TYPE.STONE:
				return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_STONE").sp_value);
			case (int)LIMIT_SHOP_ITEM_TYPE.MEDAL:
				return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_MEDAL").sp_value);
			case (int)LIMIT_SHOP_ITEM_TYPE.CARD:
				return this.cardInfo.GetIconPath();
			case (int)LIMIT_SHOP_ITEM_TYPE.ITEM:
				return this.item.GetIconPath();
			case (int)LIMIT_SHOP_ITEM_TYPE.GOLD:
				return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_GOLD").sp_value);
			case (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP:
				return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_CHARA_EXP").sp_value);
			}

			// Unknown categories give an empty string here, as they do in GetName and GetUnitName.
			return string.Empty;
		}

		public string GetName()
		{
			GetData();

			switch(this.category)
			{
			case (int)LIMIT_SHOP_ITEM_TYPE.STONE:
				return "鬼呪石";
			case (int)LIMIT_SHOP_ITEM_TYPE.MEDAL:
				return "メダル";
			case (int)LIMIT_SHOP_ITEM_TYPE.CARD:
				return cardInfo.mci_name;
			case (int)LIMIT_SHOP_ITEM_TYPE.ITEM:
				return item.mi_name;
			case (int)LIMIT_SHOP_ITEM_TYPE.GOLD:
				return "ゴールド";
			case (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP:
				return "カード経験値";
			}

			return string.Empty;
		}

		public string GetUnitName()
		{
			GetData();

			switch(this.category)
			{
			case (int)LIMIT_SHOP_ITEM_TYPE.STONE:
				return "個";
			case (int)LIMIT_SHOP_ITEM_TYPE.MEDAL:
				return "枚";
			case (int)LIMIT_SHOP_ITEM_TYPE.CARD:
				return "体";
			case (int)LIMIT_SHOP_ITEM_TYPE.ITEM:
				return "個";
			case (int)LIMIT_SHOP_ITEM_TYPE.GOLD:
				return "G";
			case (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP:
				return "pt";
			}

			return string.Empty;
		}
	}
}
