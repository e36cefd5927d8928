/*
 * Builds the friend screens: FriendBannerManager fills a scroll view with one FriendBanner per
 * entry of a friend-list response or API Result, and each banner shows one player's name, level,
 * grade, last login and leader card. A list build clears the view, creates hidden banners, queues
 * every leader card icon in one AssetLoader, waits frame by frame until it is done, then
 * initialises each banner and reveals the list. The Set*Banner calls record which list is showing
 * so SetBanner can rebuild it from a newer Result. Every banner Init overload funnels into
 * SetCardInfo, after which Update keeps the last-login text current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using WebAPI;
using static WebAPI.Gen.GetFriendList;
using static WebAPI.Gen.FriendManager;
using Data.Gen;


/// <summary>
/// Holds one player's data for a list row and renders it; the stored values are exposed through
/// read-only properties so Init(FriendBanner) can copy one banner into another.
/// </summary>
public class FriendBanner : MonoBehaviour
{
	// バナー
	[SerializeField]
	private UILabel PlayerName;
	/// <summary>
	/// Awake keeps this label's authored text as the level template; its {0} receives the player
	/// level.
	/// </summary>
	[SerializeField]
	private UILabel Level;
	[SerializeField]
	private UILabel PlayerGrade;
	/// <summary>
	/// Awake keeps this label's authored text as the template whose {0} takes the text from
	/// GetLastLoginText.
	/// </summary>
	[SerializeField]
	private UILabel LastLoginDate;
	/// <summary>
	/// Reparented under CardIconParent in Awake.
	/// </summary>
	[SerializeField]
	private Transform CardIcon;

	// カード詳細
	[SerializeField]
	private UILabel CardLevel;

	/// <summary>
	/// Suffix after MaxDaysDisplay once the last login is more than MaxDaysDisplay days ago.
	/// </summary>
	[SerializeField]
	private string DayOrMoreBeforeText;
	/// <summary>
	/// Suffix after a day count, which is always at least 2 because days are used only past 24
	/// rounded-up hours.
	/// </summary>
	[SerializeField]
	private string DaysAgoText;
	/// <summary>
	/// Suffix after an hour count of at most 24.
	/// </summary>
	[SerializeField]
	private string TimeBeforeText;
	/// <summary>
	/// Cut-off in whole days; with 60, a login 75 days ago shows as 60 followed by
	/// DayOrMoreBeforeText.
	/// </summary>
	[SerializeField]
	private int MaxDaysDisplay = 60;

	[SerializeField]
	private Transform CardIconParent;
	// 階級のアイコン
	[SerializeField]
	private UISprite RankIcon;

	#region プロパティ
	/// <summary>アクティブ時間</summary>
	private DateTime mLastLoginDateTime;

	#region レイアウト上書き用
	/// <summary>上書き用ログイン時間</summary>
	private string mInitLastLoginText;
	/// <summary>上書き用レベル</summary>
	private string mInitLevelText;
	#endregion
	#endregion

	#region 変数
	/// <summary>
	/// Copies of the values passed to SetCardInfo, kept so the properties and Init(FriendBanner)
	/// can hand them on.
	/// </summary>
	private int mPlayerId;
	private int mPlayerLevel;
	private int mPlayerGrade;
	private string mPlayerName;
	/// <summary>
	/// Raw date string from the response; it is parsed with DateTime.Parse on every refresh, so it
	/// must be in a form Parse accepts.
	/// </summary>
	private string mLastLoginDate;
	private MstCardInfo mCardInfo;
	private Texture mIconTexture;

	/// <summary>
	/// Set at the end of SetCardInfo; until then mLastLoginDate is null and Update must not parse
	/// it.
	/// </summary>
	private bool mIsInit;

	private CharacterCardIcon mCardIcon;
	#endregion

	#region プロパティ
	/// <summary>
	/// Leader card built from the banner's fields; created once, overwritten in place by each
	/// SetCardInfo and passed to CharacterDetailScene on tap. Init(FriendBanner) copies its fields
	/// rather than sharing the instance.
	/// </summary>
	private Data.Player.Card mCard = new Data.Player.Card();

	public int playerId { get { return mPlayerId; } }
	public int playerLevel { get { return mPlayerLevel; } }
	public int playerGrade { get { return mPlayerGrade; } }
	public string playerName { get { return mPlayerName; } }
	public string lastLoginDate { get { return mLastLoginDate; } }
	public Data.Player.Card card { get { return mCard; } }
	public MstCardInfo cardInfo { get { return mCardInfo; } }
	public Texture iconTexture { get { return mIconTexture; } }
	#endregion

	///**<summary>フレンドリスト情報をもとにバナーを初期化</summary>*/
	///**<param name="playerId">playerId</param>*/
	///**<param name="response">APIレスポンス</param>*/
	///**<param name="cardInfo">カード情報</param>*/
	///**<param name="iconTexture">カードテクスチャ</param>*/
	public void InitFriend(int playerId, FriendManagerResponse.Result response, MstCardInfo cardInfo, Texture iconTexture)
	{
		// The player id as a string must be a key in result.friends.
		var list = response.friends[playerId.ToString()];
		SetCardInfo(playerId, list.player_name, list.player_level, list.player_grade, list.last_login_date, list.leader_card_id.ToString(), list.card_level, list.card_max_level, list.card_exp, list.card_special_skill_level, cardInfo, iconTexture);
	}

	/**<summary>フレンド情報をもとにバナーを初期化</summary>*/
	/**<param name="playerId">playerId</param>*/
	/**<param name="response">APIレスポンス</param>*/
	/**<param name="cardInfo">カード情報</param>*/
	/**<param name="iconTexture">カードテクスチャ</param>*/
	public void Init(int playerId, FriendManagerResponse.Result response, MstCardInfo cardInfo, Texture iconTexture)
	{
		// Picks the source inside the Result: with neither approvalWait nor friends set, the
		// Result itself is indexed by id, as SetReLoadFriendPendingBanner relies on. Otherwise
		// approvalWait wins when present. A Result carrying only friends matches neither branch;
		// SetReLoadFriendListBanner uses InitFriend for that case.
		if (response.approvalWait == null && response.friends == null)
		{
			var list = response[playerId.ToString()];
			SetCardInfo(playerId, list.player_name, list.player_level, list.player_grade, list.last_login_date, list.leader_card_id.ToString(), list.card_level, list.card_max_level, list.card_exp, list.card_special_skill_level, cardInfo, iconTexture);
		}
		else if (response.approvalWait != null)
		{
			var list = response.approvalWait[playerId.ToString()];
			SetCardInfo(playerId, list.player_name, list.player_level, list.player_grade, list.last_login_date, list.leader_card_id.ToString(), list.card_level, list.card_max_level, list.card_exp, list.card_special_skill_level, cardInfo, iconTexture);

		}
	}

	///**<summary>フレンドリストを見る場合の初期化</summary>*/
	///**<param name="playerId">playerId</param>*/
	///**<param name="list">フレンドリスト</param>*/
	///**<param name="cardInfo">カード情報</param>*/
	///**<param name="iconTexture">カードテクスチャ</param>*/
	public void Init(int playerId, GetFriendListResponse.FriendList list, MstCardInfo cardInfo, Texture iconTexture)
	{
		// The ApprovalWaitList and ApplyingList overloads below differ from this one only in the
		// entry type they read.
		SetCardInfo(playerId, list.player_name, list.player_level, list.player_grade, list.last_login_date, list.leader_card_id.ToString(), list.card_level, list.card_max_level, list.card_exp, list.card_special_skill_level, cardInfo, iconTexture);
	}

	/**<summary>申請があるフレンドリストを見る場合の初期化</summary>*/
	/**<param name="playerId">playerId</param>*/
	/**<param name="list">フレンドリスト</param>*/
	/**<param name="cardInfo">カード情報</param>*/
	/**<param name="iconTexture">カードテクスチャ</param>*/
	public void Init(int playerId, GetFriendListResponse.ApprovalWaitList list, MstCardInfo cardInfo, Texture iconTexture)
	{
		SetCardInfo(playerId, list.player_name, list.player_level, list.player_grade, list.last_login_date, list.leader_card_id.ToString(), list.card_level, list.card_max_level, list.card_exp, list.card_special_skill_level, cardInfo, iconTexture);
	}

	/**<summary>すでにリクエストが送られているフレンドリストを見る場合の初期化</summary>*/
	/**<param name="playerId">playerId</param>*/
	/**<param name="list">フレンドリスト</param>*/
	/**<param name="cardInfo">カード情報</param>*/
	/**<param name="iconTexture">カードテクスチャ</param>*/
	public void Init(int playerId, GetFriendListResponse.ApplyingList list, MstCardInfo cardInfo, Texture iconTexture)
	{
		SetCardInfo(playerId, list.player_name, list.player_level, list.player_grade, list.last_login_date, list.leader_card_id.ToString(), list.card_level, list.card_max_level, list.card_exp, list.card_special_skill_level, cardInfo, iconTexture);
	}

	/**<summary>FriendBannerを初期化</summary>*/
	/**<param name="friendBanner">FriendBanner</param>*/
	public void Init(FriendBanner friendBanner)
	{
		// Takes the card values from the other banner's mCard, so id, levels, exp and skill level
		// match what that banner shows.
		var card = friendBanner.card;
		SetCardInfo(friendBanner.playerId, friendBanner.playerName, 
			friendBanner.playerLevel, friendBanner.playerGrade,
			friendBanner.lastLoginDate, card.CardId, 
			card.Level, card.MaxLevel, 
			card.Exp, card.SkillLevel,
			friendBanner.cardInfo, friendBanner.iconTexture
			);
	}
	
	#region 詳細表示/非表示処理

	/// <summary>遷移ボタン</summary>
	public void OnTap()
	{
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(mCard);
		// The coroutine runs on this banner, so it ends early if the banner is disabled or
		// destroyed before the detail scene appears.
		StartCoroutine(DiableDetailButtons());
	}

	#endregion

	void Awake()
	{
		// Keeps the authored label texts as format templates before SetCardInfo overwrites them.
		// SetCardInfo and Update format with these, so Awake must run before any Init.
		mInitLastLoginText = LastLoginDate.text;
		mInitLevelText = Level.text;
		// Moves the card icon under its designated parent once, at startup.
		CardIcon.parent = CardIconParent;
	}

	void Update()
	{
		// Before SetCardInfo there is no date to parse.
		if (!mIsInit) return;

		// Re-formats every frame so the elapsed time moves on while the screen stays open, e.g.
		// the hour count goes from 3 to 4.
		LastLoginDate.text = string.Format(mInitLastLoginText, GetLastLoginText(DateTime.Parse(mLastLoginDate)));
	}

	/// <summary>
	/// Polls once per frame until a CharacterDetailScene exists, then hides its Voice and View
	/// icons and stops. While no such scene exists it keeps waiting for as long as the banner
	/// lives.
	/// </summary>
	IEnumerator DiableDetailButtons()
	{
		while (true)
		{
			var detail = FindObjectOfType<CharacterDetailScene>();
			if (detail == null)
			{
				yield return null;
				continue;
			}

			// バナーからの遷移時、ボイスボタンとキャラ詳細ボタンを非表示にする
			detail.transform.FindChild("UI Root/Icons/Voice").gameObject.SetActive(false);
			// Both paths are relative to the detail scene's root; if FindChild finds no child it
			// returns null, and reading gameObject from that throws.
			detail.transform.FindChild("UI Root/Icons/View").gameObject.SetActive(false);

			yield break;
		}
	}

	///**<summary>フレンドバナーの初期化</summary>*/
	///**<param name="playerId">playerId</param>*/
	///**<param name="playerName">プレイヤー名</param>*/
	///**<param name="playerLevel">プレイヤーレベル</param>*/
	///**<param name="lastLoginDate">最終ログイン</param>*/
	///**<param name="leaderCardId">カードId</param>*/
	///**<param name="cardLevel">カードレベル</param>*/
	///**<param name="cardMaxLevel">カード最大レベル</param>*/
	///**<param name="cardExp">カード経験値</param>*/
	///**<param name="cardSpecialSkillLevel">スキルレベル</param>*/
	///**<param name="cardInfo">カード情報</param>*/
	///**<param name="iconTexture">カードテクスチャ</param>*/
	void SetCardInfo(int playerId, string playerName, int playerLevel, int playerGrade, string lastLoginDate, string leaderCardId, int cardLevel, int cardMaxLevel, int cardExp, int cardSpecialSkillLevel, MstCardInfo cardInfo, Texture iconTexture)
	{
		// Everything is stored first, because the properties, Update and the detail tap read these
		// fields rather than the arguments.
		mPlayerId = playerId;
		mPlayerLevel = playerLevel;
		mPlayerName = playerName;
		mPlayerGrade = playerGrade;
		mLastLoginDate = lastLoginDate;
		mCardInfo = cardInfo;
		mIconTexture = iconTexture;

		// mCard is filled before GetMaster is called on it below, so GetMaster sees this banner's
		// card values and not the previous ones.
		mCard.CardId = leaderCardId;
		mCard.Level = cardLevel;
		mCard.MaxLevel = cardMaxLevel;
		mCard.Exp = cardExp;
		mCard.SkillLevel = cardSpecialSkillLevel;

		PlayerName.text = playerName;
		// Formats the template kept in Awake, e.g. "Lv.{0}" with level 35 gives "Lv.35".
		Level.text = string.Format(mInitLevelText, playerLevel);
		// The grade name comes from master data keyed by the grade number as a string; that record
		// must exist.
		PlayerGrade.text = MasterData.Get<MstGrade>(playerGrade.ToString()).mgr_name;
		// The sprite name is built from the grade, e.g. grade 3 selects rank_icon_3;
		// MakePixelPerfect then sizes the sprite to its native pixels.
		RankIcon.spriteName = string.Format("rank_icon_{0}", playerGrade);
		RankIcon.MakePixelPerfect();

		// Set once here as well, because banners are created inactive and Update does not run on
		// inactive objects.
		LastLoginDate.text = string.Format(mInitLastLoginText, GetLastLoginText(DateTime.Parse(mLastLoginDate)));
		// The level label combines current level, max level and the limit level from the card's
		// master record.
		CardLevel.text = RankingScene.GetCardLevelLabel(cardLevel, cardMaxLevel, mCard.GetMaster().mcs_limitlevel);

		// GetComponentInChildren without includeInactive skips inactive objects, so the object is
		// switched on just for the lookup and then restored, leaving hidden banners hidden.
		var temp = gameObject.activeSelf;
		gameObject.SetActive(true);
		GetComponentInChildren<CharacterCardIcon>().SetCard(cardInfo, iconTexture);
		gameObject.SetActive(temp);

		// From here on Update refreshes the login text every frame.
		mIsInit = true;
	}

	/// <summary>
	/// Rounds elapsed time up: 30 minutes gives 1 hour and exactly 24 hours still gives 24. At 30.2
	/// hours the hour count is 31, so days are used instead: ceil of 1.26 gives 2. Past
	/// MaxDaysDisplay days only the cap is shown.
	/// </summary>
	string GetLastLoginText(DateTime lastLoginDateTime)
	{
		// A last login later than WebAPI.Time.Now gives a negative span; that rounds up to 0 or
		// less and takes the hour branch.
		var diffTime = WebAPI.Time.Now - lastLoginDateTime;

		var hour = Mathf.CeilToInt((float)diffTime.TotalHours);
		if (hour <= 24)
		{
			return hour + TimeBeforeText;
		}

		var day = Mathf.CeilToInt((float)diffTime.TotalDays);
		if (day <= MaxDaysDisplay)
		{
			return day + DaysAgoText;
		}

		return MaxDaysDisplay + DayOrMoreBeforeText;
	}
}
/// <summary>
/// フレンドバナー管理
/// </summary>
public partial class FriendBannerManager : MonoBehaviour
{
	#region SerializeField

	/// <summary>
	/// Its Create returns the banner rows and its Delete clears them; its UIScrollView component is
	/// cached lazily in mScrollView.
	/// </summary>
	[SerializeField]
	QuestScrollView ScrollView;
	/// <summary>フレンドバナーのPrefab</summary>
	[SerializeField]
	GameObject BannerPrefab;
	/// <summary>
	/// Switched on and off together with BannerPrefab around Create.
	/// </summary>
	[SerializeField]
	GameObject CardInfoPrefab;
	/// <summary>
	/// Placeholder shown when a list has no entries.
	/// </summary>
	[SerializeField]
	GameObject UserNone;
	/// <summary>
	/// Shown only when there are enough banners for scrolling to be enabled.
	/// </summary>
	[SerializeField]
	GameObject ScrollBar;
	
	/// <summary>
	/// Shows friend count and limit; its authored text is the template whose {0} takes the count
	/// and {1} the limit.
	/// </summary>
	[SerializeField]
	UILabel FriendNamberValue;
	
	#endregion

	/// <summary>
	/// Friend-list response from the initial screen load. SetReLoadBanner prunes its
	/// approval_wait_list.
	/// </summary>
	private GetFriendListResponse mFriendList;
	/// <summary>
	/// Latest API Result, read by every reload coroutine.
	/// </summary>
	private FriendManagerResponse mResult;
	/// <summary>
	/// Captured only once, because after formatting the label holds numbers instead of
	/// placeholders.
	/// </summary>
	private string mInitFriendNumberValue;

	/// <summary>
	/// Shared friendCount, friendLimit, approvalCount and cached friendList; the reload coroutines
	/// overwrite them from the Result.
	/// </summary>
	private FriendInfoManager mFriendInfoManager;

	/// <summary>表示中のバナーの種類</summary>
	private enum BannerType
	{
		/// <summary>
		/// No list built yet; SetBanner then does nothing.
		/// </summary>
		None,
		ApprovalWait,
		FriendList,
		FriendPending,
	}
	/// <summary>
	/// Set by the Set*Banner calls; SetBanner rebuilds the same kind of list from an API Result.
	/// </summary>
	private BannerType mBannerType = BannerType.None;

	// スクロールビュー
	private UIScrollView mScrollView;
	// スクロールバーが付くスクロールビューの数
	[SerializeField]
	private int ScrollNumber = 5;

	#region プロパティ
	public FriendInfoManager friendInfoManager { get { return mFriendInfoManager; } }
	#endregion

	/// <summary>申請があるフレンドバナーを設定する</summary>
	/// <param name="friendList">フレンドリスト</param>
	/// <param name="friendInfoManager">フレンド情報</param>
	public void SetApprovalWaitBanner(GetFriendListResponse friendList, FriendInfoManager friendInfoManager)
	{
		// Inputs are stored before StartCoroutine, because the coroutine runs up to its first
		// yield immediately and reads them from these fields.
		mFriendInfoManager = friendInfoManager;
		mFriendList = friendList;
		mBannerType = BannerType.ApprovalWait;

		StartCoroutine(SetApprovalWait());
	}

	/// <summary>フレンドリストバナーを設定する</summary>
	/// <param name="friendList">フレンドリスト</param>
	/// <param name="friendInfoManager">フレンド情報</param>
	public void SetFriendListBanner(GetFriendListResponse friendList, FriendInfoManager friendInfoManager)
	{
		mFriendInfoManager = friendInfoManager;
		mFriendList = friendList;
		mBannerType = BannerType.FriendList;

		StartCoroutine(SetFriendList());
	}

	/// <summary>フレンドリストバナーを設定する（フレンド応募許可の後）</summary>
	/// <param name="result">API Result</param>
	/// <param name="friendInfoManager">フレンド情報</param>
	public void SetFriendListBanner(FriendManagerResponse result, FriendInfoManager friendInfoManager)
	{
		// This overload records mResult and not mFriendList, so this mode works from the Result
		// only.
		mFriendInfoManager = friendInfoManager;
		mResult = result;
		mBannerType = BannerType.FriendList;
		// Rebuilds directly from result.friends; this path never shows the empty-list placeholder.
		StartCoroutine(SetReLoadFriendListBanner());
	}

	/// <summary>フレンド申請中のバナーを設定する</summary>
	/// <param name="friendList">フレンドリスト</param>
	/// <param name="friendInfoManager">フレンド情報</param>
	public void SetFriendPendingBanner(GetFriendListResponse friendList, FriendInfoManager friendInfoManager)
	{
		mFriendInfoManager = friendInfoManager;
		mFriendList = friendList;
		mBannerType = BannerType.FriendPending;

		StartCoroutine(SetFriendPending());
	}
	
	/// <summary>フレンド申請中のバナーを設定する（フレンド削除の後）</summary>
	/// <param name="result">API Result</param>
	/// <param name="friendInfoManager">フレンド情報</param>
	public void SetFriendPendingBanner(FriendManagerResponse result, FriendInfoManager friendInfoManager)
	{
		// Pending entries are read by indexing the Result itself, so it must carry neither friends
		// nor approvalWait (see FriendBanner.Init).
		mFriendInfoManager = friendInfoManager;
		mResult = result;
		mBannerType = BannerType.FriendPending;
		StartCoroutine(SetReLoadFriendPendingBanner());
	}

	/// <summary>すべてのバナーを更新する</summary>
	/// <param name="result">API Result</param>
	public void SetBanner(FriendManagerResponse result)
	{
		// mBannerType is left as it is, so the list rebuilt is whichever one the last Set*Banner
		// call chose.
		mResult = result;
		StartCoroutine(SetReLoadBanner());
	}

	/// <summary>バナーなし設定</summary>
	public void SetNoneBanner(int addFriendCount)
	{
		// Applies the delta first, e.g. a count of 12 with -1 gives 11, then empties the list and
		// shows the placeholder.
		mFriendInfoManager.friendCount += addFriendCount;
		ScrollView.Delete();
		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
		UserNone.SetActive(true);
		ScrollBar.SetActive(false);
	}

	/// <summary>フレンド人数情報の更新</summary>
	public void SetFriendNumberValue()
	{
		// Reformats with the current shared counts.
		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
	}

	void Awake()
	{
		// Captured here, before any coroutine overwrites the label with numbers.
		InitFriendNumberValue();
	}


	/// <summary>申請が来たバナー設置処理</summary>
	IEnumerator SetApprovalWait()
	{
		// Uses the counts already held by mFriendInfoManager; this path does not change them.
		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
		
		// With no entries the scroll view is skipped and the placeholder shown instead.
		if (mFriendList.approval_wait_list.Count > 0)
		{
			// One hidden banner per entry; the loop below fills them by position.
			GameObject[] banners = SetStartScrollView(mFriendList.approval_wait_list.Count);
			// Maps each player key to its queued icon path so textures can be fetched by key after
			// loading.
			var iconPathList = new Dictionary<string, string>();

			// Banners are initialised inside the using block, while the loader still holds the
			// loaded assets.
			using (var assetLoader = new AssetLoader())
			{
				// カードアイコンの準備
				foreach (var list in mFriendList.approval_wait_list)
				{
					AddAssetLoader(list.Key, list.Value.leader_card_id, assetLoader, iconPathList);
				}

				// 準備したアイコンをロードして待つ
				assetLoader.Load();

				// Yields one frame at a time until every queued icon has loaded, so the screen
				// keeps running meanwhile.
				while (!assetLoader.isDone)
				{
					yield return null;
				}

				// バナーデータの設定
				int count = 0;
				// Enumerates the same dictionary in the same order as the first pass, so
				// banners[count] pairs with its entry; the list must not change while the loader
				// waits.
				foreach (var list in mFriendList.approval_wait_list)
				{
					FriendBanner banner = banners[count].GetComponent<FriendBanner>();
					// Same master lookup AddAssetLoader made for this card id.
					MstCardInfo info = MasterData.Get<MstCardInfo>(list.Value.leader_card_id.ToString());
					Texture texture = (Texture)assetLoader.Get(iconPathList[list.Key]);
					// Keys are player ids as strings; int.Parse throws on a non-numeric key.
					banner.Init(int.Parse(list.Key), list.Value, info, texture);
					++count;
				}
			}

			// Reveals all banners at once and shows the bar if scrolling is on.
			SetEndScrollView(banners);
		}
		else
		{
			UserNone.SetActive(true);
			ScrollBar.SetActive(false);
		}

		// The count label is switched on at the end, whether or not the list was empty.
		FriendNamberValue.gameObject.SetActive(true);
	}

	/// <summary>フレンドリストを表示するバナー設置処理</summary>
	IEnumerator SetFriendList()
	{
		// Same flow as SetApprovalWait, over friend_list.
		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
		
		if (mFriendList.friend_list.Count > 0)
		{
			GameObject[] banners = SetStartScrollView(mFriendList.friend_list.Count);
			var iconPathList = new Dictionary<string, string>();

			using (var assetLoader = new AssetLoader())
			{
				// カードアイコンの準備
				foreach (var list in mFriendList.friend_list)
				{
					AddAssetLoader(list.Key, list.Value.leader_card_id, assetLoader, iconPathList);
				}

				// 準備したアイコンをロードして待つ
				assetLoader.Load();

				while (!assetLoader.isDone)
				{
					yield return null;
				}

				// バナーデータの設定
				int count = 0;
				foreach (var list in mFriendList.friend_list)
				{
					FriendBanner banner = banners[count].GetComponent<FriendBanner>();
					MstCardInfo info = MasterData.Get<MstCardInfo>(list.Value.leader_card_id.ToString());
					Texture texture = (Texture)assetLoader.Get(iconPathList[list.Key]);
					// Resolves to the FriendList overload.
					banner.Init(int.Parse(list.Key), list.Value, info, texture);
					++count;
				}
			}

			SetEndScrollView(banners);
		}
		else
		{
			UserNone.SetActive(true);
			ScrollBar.SetActive(false);
		}

		FriendNamberValue.gameObject.SetActive(true);
	}

	/// <summary>申請中のバナー設置処理</summary>
	IEnumerator SetFriendPending()
	{
		// Same flow as SetApprovalWait, over applying_list.
		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
		
		if (mFriendList.applying_list.Count > 0)
		{
			GameObject[] banners = SetStartScrollView(mFriendList.applying_list.Count);
			var iconPathList = new Dictionary<string, string>();
			
			using (var assetLoader = new AssetLoader())
			{
				// カードアイコンの準備
				foreach (var list in mFriendList.applying_list)
				{
					AddAssetLoader(list.Key, list.Value.leader_card_id, assetLoader, iconPathList);
				}
				
				// 準備したアイコンをロードして待つ
				assetLoader.Load();
				
				while (!assetLoader.isDone)
				{
					yield return null;
				}
				
				// バナーデータの設定
				int count = 0;
				foreach (var list in mFriendList.applying_list)
				{
					FriendBanner banner = banners[count].GetComponent<FriendBanner>();
					MstCardInfo info = MasterData.Get<MstCardInfo>(list.Value.leader_card_id.ToString());
					Texture texture = (Texture)assetLoader.Get(iconPathList[list.Key]);
					// Resolves to the ApplyingList overload.
					banner.Init(int.Parse(list.Key), list.Value, info, texture);
					++count;
				}
			}

			SetEndScrollView(banners);
		}
		else
		{
			UserNone.SetActive(true);
			ScrollBar.SetActive(false);
		}
		
		FriendNamberValue.gameObject.SetActive(true);
	}

	/// <summary>表示中のバナーの再設定をするバナー設置処理</summary>
	IEnumerator SetReLoadBanner()
	{
		// None matches no case, so SetBanner before any Set*Banner call does nothing.
		switch (mBannerType)
		{
		case BannerType.ApprovalWait:
			// An approval adds a friend, so the friend list screen rebuilds from this result the
			// next time it is enabled.
			if (mResult.result.friends != null)
				mFriendInfoManager.friendList = mResult;
			// The bulk denial walks the list fetched with the friend screen, so the requests
			// answered since leave it.
			foreach (var key in mFriendList.approval_wait_list.Keys.ToList())
				if (mResult.result.approvalWait == null || !mResult.result.approvalWait.ContainsKey(key))
					mFriendList.approval_wait_list.Remove(key);
			// The keys are copied with ToList above because removing while enumerating the live
			// Keys would throw; with approvalWait null every entry is removed. yield return waits
			// for the rebuild to finish.
			yield return StartCoroutine(SetReLoadApprovalWaitBanner());
			break;
		case BannerType.FriendList:
			// The friend list screen opened again rebuilds from this result too.
			mFriendInfoManager.friendList = mResult;
			yield return StartCoroutine(SetReLoadFriendListBanner());
			break;
		// The pending reload reads only the Result; the cached lists are left untouched.
		case BannerType.FriendPending:
			yield return StartCoroutine(SetReLoadFriendPendingBanner());
			break;
		}
	}

	/// <summary>申請が来たバナーの再設定をするバナー設置処理</summary>
	IEnumerator SetReLoadApprovalWaitBanner()
	{
		// Ensures the count template exists before formatting; once captured this does nothing.
		InitFriendNumberValue();

		// The Result's totals replace the shared counters before the label is formatted from them.
		mFriendInfoManager.friendLimit = mResult.friend_limit;
		mFriendInfoManager.friendCount = mResult.friend_count;
		// approvalWait is left unset once no request is waiting.
		mFriendInfoManager.approvalCount = (mResult.result.approvalWait == null) ? 0 : mResult.result.approvalWait.Count;

		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);

		// Nothing waiting: clear the old rows, show the placeholder and stop before any loading.
		if (mFriendInfoManager.approvalCount == 0)
		{
			ScrollView.Delete();
			UserNone.SetActive(true);
			ScrollBar.SetActive(false);
			yield break;
		}

		// Undoes a placeholder left by an earlier empty build.
		UserNone.SetActive(false);
		ScrollBar.SetActive(true);
		// approvalWait is non-null here, because approvalCount was nonzero.
		GameObject[] banners = SetStartScrollView(mResult.result.approvalWait.Count);
		var iconPathList = new Dictionary<string, string>();

		using (var assetLoader = new AssetLoader())
		{
			// カードアイコンの準備
			foreach (var wait in mResult.result.approvalWait)
			{
				AddAssetLoader(wait.Key, wait.Value.leader_card_id, assetLoader, iconPathList);
			}

			// 準備したアイコンをロードして待つ
			assetLoader.Load();

			while (!assetLoader.isDone)
			{
				yield return null;
			}

			// バナーデータの設定
			int count = 0;
			// Same dictionary, same order as the queuing loop, so each banner index matches its
			// entry.
			foreach (var wait in mResult.result.approvalWait)
			{
				FriendBanner banner = banners[count].GetComponent<FriendBanner>();
				MstCardInfo info = MasterData.Get<MstCardInfo>(wait.Value.leader_card_id.ToString());
				Texture texture = (Texture)assetLoader.Get(iconPathList[wait.Key]);
				// Init reads the entry back out of result.approvalWait by this same key.
				banner.Init(int.Parse(wait.Key), mResult.result, info, texture);
				++count;
			}
		}

		SetEndScrollView(banners);
	}

	/// <summary>フレンドリストを表示するバナーの再設定をするバナー設置処理</summary>
	IEnumerator SetReLoadFriendListBanner()
	{
		// Assumes result.friends is set. An empty dictionary yields zero banners, scrolling off
		// and the bar hidden, with the placeholder still off.
		UserNone.SetActive(false);
		ScrollBar.SetActive(true);
		InitFriendNumberValue();

		mFriendInfoManager.friendLimit = mResult.friend_limit;
		mFriendInfoManager.friendCount = mResult.friend_count;

		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
		GameObject[] banners = SetStartScrollView(mResult.result.friends.Count);
		var iconPathList = new Dictionary<string, string>();

		using (var assetLoader = new AssetLoader())
		{
			// カードアイコンの準備
			foreach (var friend in mResult.result.friends)
			{
				AddAssetLoader(friend.Key, friend.Value.leader_card_id, assetLoader, iconPathList);
			}

			// 準備したアイコンをロードして待つ
			assetLoader.Load();

			while (!assetLoader.isDone)
			{
				yield return null;
			}

			// バナーデータの設定
			int count = 0;
			foreach (var friend in mResult.result.friends)
			{
				FriendBanner banner = banners[count].GetComponent<FriendBanner>();
				MstCardInfo info = MasterData.Get<MstCardInfo>(friend.Value.leader_card_id.ToString());
				Texture texture = (Texture)assetLoader.Get(iconPathList[friend.Key]);
				// InitFriend reads the entry from result.friends by this same key.
				banner.InitFriend(int.Parse(friend.Key), mResult.result, info, texture);
				++count;
			}
		}

		SetEndScrollView(banners);
	}

	/// <summary>フレンド申請中を表示するバナーの再設定をするバナー設置処理</summary>
	IEnumerator SetReLoadFriendPendingBanner()
	{
		UserNone.SetActive(false);
		ScrollBar.SetActive(true);
		InitFriendNumberValue();

		mFriendInfoManager.friendLimit = mResult.friend_limit;
		mFriendInfoManager.friendCount = mResult.friend_count;
		
		FriendNamberValue.text = string.Format(mInitFriendNumberValue, mFriendInfoManager.friendCount, mFriendInfoManager.friendLimit);
		// The Result itself serves as the dictionary of pending players; Count() is the LINQ
		// extension over its keys.
		GameObject[] banners = SetStartScrollView(mResult.result.Keys.Count());
		var iconPathList = new Dictionary<string, string>();

		using (var assetLoader = new AssetLoader())
		{
			// カードアイコンの準備
			foreach(var key in mResult.result.Keys)
			{
				// Each entry is fetched by key twice, here and again when initialising.
				AddAssetLoader(key, mResult.result[key].leader_card_id, assetLoader, iconPathList);
			}

			// 準備したアイコンをロードして待つ
			assetLoader.Load();
			
			while (!assetLoader.isDone)
			{
				yield return null;
			}
			
			// バナーデータの設定
			int count = 0;
			foreach (var key in mResult.result.Keys)
			{
				FriendBanner banner = banners[count].GetComponent<FriendBanner>();
				MstCardInfo info = MasterData.Get<MstCardInfo>(mResult.result[key].leader_card_id.ToString());
				Texture texture = (Texture)assetLoader.Get(iconPathList[key]);
				// Goes through Init's first branch, which indexes the Result by key when
				// approvalWait and friends are both null.
				banner.Init(int.Parse(key), mResult.result, info, texture);
				++count;
			}
		}
		
		SetEndScrollView(banners);
	}
	
	/// <summary>フレンド人数人数表示テキストのレイアウト上書き用に保存</summary>
	private void InitFriendNumberValue()
	{
		// Only the first capture is kept; re-reading a formatted label would lose the {0} and {1}
		// placeholders.
		if (string.IsNullOrEmpty(mInitFriendNumberValue))
			mInitFriendNumberValue = FriendNamberValue.text;
	}

	/// <summary>AssetLoader設定</summary>
	/// <param name="key">フレンド情報Key</param>
	/// <param name="cardId">カードId</param>
	/// <param name="assetLoader">AssetLoader</param>
	/// <param name="iconPathList">カードのIconPassList</param>
	private void AddAssetLoader(string key, int cardId, AssetLoader assetLoader, Dictionary<string, string> iconPathList)
	{
		// The card's master record must exist, because its icon path is read without a null check.
		MstCardInfo info = MasterData.Get<MstCardInfo>(cardId.ToString());
		string iconPass = info.GetIconPath();
		// Queued for the loader's next Load; the banner loop later gets the texture by this same
		// path.
		assetLoader.Add(iconPass);
		// Add throws on a repeated key; each key comes from one response dictionary, so every
		// player appears once.
		iconPathList.Add(key, iconPass);
	}

	/// <summary>ScrollViewのスクロールバー付属設定</summary>
	/// <param name="number">作成数</param>
	private GameObject[] SetStartScrollView(int number)
	{
		// 前のData削除
		ScrollView.Delete();
		
		// アクティブ
		BannerPrefab.SetActive(true);
		// The templates are active only while Create runs and are switched off again right after.
		CardInfoPrefab.SetActive(true);
		
		// 作成
		GameObject[] banners = ScrollView.Create(BannerPrefab, number);
		
		// 非アクティブ
		BannerPrefab.SetActive(false);
		CardInfoPrefab.SetActive(false);
		// New rows stay hidden until SetEndScrollView, so banners are not shown half-filled while
		// icons load.
		foreach (var banner in banners)
		{
			banner.SetActive(false);
		}
		// スクロールバーの表示を消す
		ScrollBar.SetActive(false);

		// スクロールビューの取得
		if (mScrollView == null)
			mScrollView = ScrollView.GetComponent<UIScrollView>();

		// ScrollNumber未満ならスクロールを無効
		mScrollView.enabled = (banners.Length < ScrollNumber) ? false : true;

		// 戻り値
		return banners;
	}

	/// <summary>ScrollViewのスクロールバー付属設定</summary>
	/// <param name="banners">BannerList</param>
	private void SetEndScrollView(GameObject[] banners)
	{
		// Shows every row at once, after all have been initialised.
		foreach (var banner in banners)
		{
			banner.SetActive(true);
		}
		
		// スクロールビューの取得
		if (mScrollView == null)
			mScrollView = ScrollView.GetComponent<UIScrollView>();

		// mScrollView.enabled was set in SetStartScrollView: with ScrollNumber 5, four banners
		// leave scrolling off and the bar hidden, while five or more turn both on.
		ScrollBar.SetActive(mScrollView.enabled);
	}
}
