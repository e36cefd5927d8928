/*
 * Lists supporters the player can pick and reports the choice through its properties. Open stores
 * the callbacks statically, adds a back-button callback only once the EndComment tutorial flag is
 * finished, and hands setup to ShopMenuBase. Each enable fetches the list unless isConnect was
 * just set to false. It then loads every leader icon, creates one banner per supporter, and fills
 * friends first, then others. Each group is ordered by rarity descending, then player level
 * ascending. Back, the unnecessary button and a banner tap set isReturn, isSupportUnnecessary,
 * suppoterId and tapBanner to tell the three outcomes apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

public class SupportSelectionScene : MonoBehaviour {
	[SerializeField]
	private QuestScrollView ScrollView;
	/// <summary>
	/// Scrolling needs at least this many banners; with the default 5, four banners disable both
	/// the scroll view and the scroll bar.
	/// </summary>
	[SerializeField]
	private int ScrollNumber = 5;

	[SerializeField]
	private GameObject BannerPrefab;
	[SerializeField]
	private GameObject CardInfoPrefab;
	[SerializeField]
	private GameObject ScrollBar;

	private static Action mOnOpen;
	private static Action mOnClose;
	private static SupportSelectionScene mScene;

	private UIScrollView mScrollView;

	private bool mIsSupportUnnecessary;
	private bool mIsReturn;
	private int mSuppoterId;
	private SupportSelectionBanner mTapBanner;
	private QuestTutorialController mQuestTutorialController;
	/// <summary>
	/// Setting isConnect to false skips one fetch; OnEnable resets it to true afterwards.
	/// </summary>
	private bool mIsConnect = true;

	public bool isSupportUnnecessary { get { return mIsSupportUnnecessary; } }
	public SupportSelectionBanner tapBanner { get { return mTapBanner; } }
	public bool isReturn { get { return mIsReturn; } }

	public bool isConnect { set { mIsConnect = value; } }
	public int suppoterId { get { return mSuppoterId; } }

	public static void Open(Action onOpen, Action onClose) {
		mOnOpen = onOpen;
		mOnClose = onClose;

		if (TutorialController.IsFinished(TutorialFlag.EndComment)) {
			var back = CommonUI.BackButton.AddCallback(
				() => FindObjectOfType<SupportSelectionScene>().OnClose(),
				true);

			mOnClose += back.Dispose;
		}

		ShopMenuBase.Init<SupportSelectionScene>(mOnOpen, mScene, "SupportSelectionScene");
	}

	/// <summary>閉じるボタンイベント</summary>
	public void OnClose() {
		// Back: isReturn is true and no supporter is chosen.
		mIsSupportUnnecessary = false;
		mIsReturn = true;
		mSuppoterId = 0;
		mTapBanner = null;
		SoundManager.Play(SoundID.SE_0003, false, 2);
		ShopMenuBase.Close<SupportSelectionScene>(
			ref mScene,
			gameObject,
			mOnClose);
	}

	/// <summary>サポートキャラ不要ボタン押下</summary>
	public void OnTapSupportUnnecessary() {
		// Declining support: isSupportUnnecessary is true, isReturn is false and no supporter is
		// chosen.
		mIsSupportUnnecessary = true;
		mIsReturn = false;
		mSuppoterId = 0;
		mTapBanner = null;
		SoundManager.Play(SoundID.SE_0002, false, 2);
		ShopMenuBase.Close<SupportSelectionScene>(
			ref mScene,
			gameObject,
			mOnClose);
	}

	void Awake() {
		mQuestTutorialController = GameObject.Find("Tutorial").GetComponent<QuestTutorialController>();

		ShopMenuBase.Open(mOnOpen);
		mQuestTutorialController.SetInvalidSupportCollider(transform.root);
	}

	void OnEnable() {
		if (mIsConnect) {
			StartCoroutine(CallGen());
		}
		// Resetting here makes a false value apply to a single enable only.
		isConnect = true;
	}

	IEnumerator CallGen() {
		using (CommonUI.ShowLoadingIndicator()) {
			var gen = new WebAPI.Gen.GetSupporterList();

			gen.Call();

			while (!gen.isDone) { yield return null; } //待つ

			if (gen.error != null) {
				// Errors are rethrown here rather than shown in a dialog, which ends the
				// coroutine.
				throw gen.error;
			}
			else {
				var result = gen.result.supporter_list;
				// Maps each supporter key to its icon path so the texture can be fetched after
				// loading; Dictionary.Add throws if a key appears in both lists.
				var iconPathList = new Dictionary<string, string>();

				using (var assetLoader = new AssetLoader()) {
					foreach (var key in result.friend_supporter_list.Keys) {
						AddAssetLoader(key, result.friend_supporter_list[key].leader_card_id, assetLoader, iconPathList);
					}

					foreach (var key in result.other_supporter_list.Keys) {
						AddAssetLoader(key, result.other_supporter_list[key].leader_card_id, assetLoader, iconPathList);
					}

					assetLoader.Load();

					while (!assetLoader.isDone) { yield return null; }

					// Banners are created inactive, filled in order, then activated in one pass.
					var array = SetStartScrollView(result.friend_supporter_list.Count + result.other_supporter_list.Count);
					var index = 0;

					// Example: friends A (rarity 5, level 30), B (rarity 5, level 10) and C
					// (rarity 4) fill the banners in the order B, A, C.
					foreach (var sort in result.friend_supporter_list.OrderByDescending(value => MasterData.Get<Data.Gen.MstCardInfo>(value.Value.leader_card_id.ToString()).mci_rarity).ThenBy(value => value.Value.player_level)) {
						var banner = array[index++].GetComponent<SupportSelectionBanner>();
						var cardInfo = MasterData.Get<Data.Gen.MstCardInfo>(sort.Value.leader_card_id.ToString());
						var iconTexture = (Texture)assetLoader.Get(iconPathList[sort.Key]);
						banner.Init(sort.Key, sort.Value, cardInfo, iconTexture,
									(tapBanner) => {
										mTapBanner = tapBanner;

										var id = tapBanner.id;
										// int.Parse requires the supporter key to be numeric.
										mSuppoterId = int.Parse(id);
										mIsSupportUnnecessary = false;
										mIsReturn = false;
										ShopMenuBase.Close<SupportSelectionScene>(
											ref mScene,
											gameObject,
											mOnClose);
									});
					}

					// Others continue from the index where friends stopped, so every other
					// supporter comes after all the friends.
					foreach (var sort in result.other_supporter_list.OrderByDescending(value => MasterData.Get<Data.Gen.MstCardInfo>(value.Value.leader_card_id.ToString()).mci_rarity).ThenBy(value => value.Value.player_level)) {
						var banner = array[index++].GetComponent<SupportSelectionBanner>();
						var cardInfo = MasterData.Get<Data.Gen.MstCardInfo>(sort.Value.leader_card_id.ToString());
						var iconTexture = (Texture)assetLoader.Get(iconPathList[sort.Key]);
						banner.Init(sort.Key, sort.Value, cardInfo, iconTexture,
									(tapBanner) => {
										mTapBanner = tapBanner;

										var id = tapBanner.id;
										mSuppoterId = int.Parse(id);
										mIsSupportUnnecessary = false;
										mIsReturn = false;
										ShopMenuBase.Close<SupportSelectionScene>(
											ref mScene,
											gameObject,
											mOnClose);
									});
					}

					SetEndScrollView(array);

					// In the tutorial the guide points at the first banner, whose collider alone is enabled.
					if (0 < array.Length) {
						mQuestTutorialController.SetSupportBannerCollider(array[0]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Queues one icon per supporter before the single Load call.
	/// </summary>
	void AddAssetLoader(string key, int cardId, AssetLoader assetLoader, Dictionary<string, string> iconPathList) {
		var cardInfo = MasterData.Get<Data.Gen.MstCardInfo>(cardId.ToString());
		var iconPath = cardInfo.GetIconPath();
		assetLoader.Add(iconPath);
		iconPathList.Add(key, iconPath);
	}

	GameObject[] SetStartScrollView(int number) {
		// Banners of an earlier fetch are removed first.
		ScrollView.Delete();

		// The prefabs are active only during Create; the copies are then hidden until
		// SetEndScrollView shows them.
		BannerPrefab.SetActive(true);
		CardInfoPrefab.SetActive(true);

		var banners = ScrollView.Create(BannerPrefab, number);

		BannerPrefab.SetActive(false);
		CardInfoPrefab.SetActive(false);

		foreach (var banner in banners) {
			banner.SetActive(false);
		}

		// Cached on first use.
		if (mScrollView == null) {
			mScrollView = ScrollView.GetComponent<UIScrollView>();
		}

		mScrollView.enabled = !(banners.Length < ScrollNumber);

		return banners;
	}

	void SetEndScrollView(GameObject[] banners) {
		foreach (var banner in banners) {
			banner.SetActive(true);
		}

		// The scroll bar shows only when SetStartScrollView enabled scrolling, so that method must
		// run first.
		ScrollBar.SetActive(mScrollView.enabled);
	}
}
