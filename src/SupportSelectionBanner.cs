/*
 * Shows one supporter entry in the support selection list. Both public Init overloads unpack a
 * friend or other-supporter record into one private Init. That Init writes the labels, fills a
 * Data.Player.Card for the detail screen, looks up the special skill for the skill level, and sets
 * the card icon. Awake must run before Init, because it captures the label texts that Init uses as
 * format strings.
 */
using System.Collections;
using UnityEngine;

using FriendSupporterList = WebAPI.Gen.GetSupporterList.GetSupporterListResponse.FriendSupporterList;
using OtherSupporterList = WebAPI.Gen.GetSupporterList.GetSupporterListResponse.OtherSupporterList;

public class SupportSelectionBanner : MonoBehaviour {
	[SerializeField]
	private Transform CardIcon;
	[SerializeField]
	private Transform CardIconParent;
	[SerializeField]
	private UILabel CardLevel;
	[SerializeField]
	private UILabel SpecialLevel;
	[SerializeField]
	private UILabel SpecialName;
	[SerializeField]
	private UILabel SpecialDescription;
	[SerializeField]
	private UILabel PlayerName;
	[SerializeField]
	private UILabel PlayerLevel;
	[SerializeField]
	private UILabel CharacterEXPValue;

	[SerializeField]
	private GameObject FriendName;

	/// <summary>
	/// Format strings taken from the labels' starting text in Awake; for example, a label text
	/// "Lv{0}" with level 12 gives "Lv12".
	/// </summary>
	private string mInitSpecialLevel;
	private string mInitPlayerLevel;
	private System.Action<SupportSelectionBanner> mBannerAction;
	private string mId;
	private Data.Player.Card mCard = new Data.Player.Card();

	public string id { get { return mId; } }
	public string specialName { get { return SpecialName.text; } }
	public string specialDescription { get { return SpecialDescription.text; } }

	public void OnTap() {
		// Depends on Init having supplied the action, which is null before then.
		mBannerAction(this);
		SoundManager.Play(SoundID.SE_0002, false, 2);
	}

	public void OnClick() {
		OnTap();
	}

	public void OnTapCharacter() {
		SoundManager.Play(SoundID.SE_0006, false, 2);
		CharacterDetailScene.Open(mCard);

		// The detail scene may not exist yet when Open returns, so a coroutine waits for it.
		StartCoroutine(DiableDetailButtons());
	}

	public void Init(string id, FriendSupporterList list, Data.Gen.MstCardInfo cardInfo, Texture iconTexture, System.Action<SupportSelectionBanner> bannerAction) {
		// The two overloads differ only in the record type and the isFriend flag: true here, false
		// for others, which turns FriendName on or off.
		Init(id
			, list.player_name, list.player_level, list.card_exp, list.card_special_skill_level, list.leader_card_id, list.card_level, list.card_max_level
			, true
			, cardInfo, iconTexture, bannerAction
		);
	}

	public void Init(string id, OtherSupporterList list, Data.Gen.MstCardInfo cardInfo, Texture iconTexture, System.Action<SupportSelectionBanner> bannerAction) {
		Init(id
			, list.player_name, list.player_level, list.card_exp, list.card_special_skill_level, list.leader_card_id, list.card_level, list.card_max_level
			, false
			, cardInfo, iconTexture, bannerAction
		);
	}

	void Init(string id
		, string playerName, int playerLevel, int cardExp, int cardSpecialSkillLevel, int leaderCardId, int cardLevel, int cardMaxLevel
		, bool isFriend
		, Data.Gen.MstCardInfo cardInfo, Texture iconTexture, System.Action<SupportSelectionBanner> bannerAction) {

		mId = id;
		mBannerAction = bannerAction;
		PlayerName.text = playerName;
		PlayerLevel.text = string.Format(mInitPlayerLevel, playerLevel);
		CharacterEXPValue.text = cardExp.ToString();
		SpecialLevel.text = string.Format(mInitSpecialLevel, cardSpecialSkillLevel);
		// The third argument is the limit level from MstCardStatus, looked up by the leader card
		// id.
		CardLevel.text = RankingScene.GetCardLevelLabel(cardLevel, cardMaxLevel,
													MasterData.Get<Data.Gen.MstCardStatus>(leaderCardId.ToString()).mcs_limitlevel);

		mCard.CardId = leaderCardId.ToString();
		mCard.Level = cardLevel;
		mCard.MaxLevel = cardMaxLevel;
		mCard.Exp = cardExp;
		mCard.SkillLevel = cardSpecialSkillLevel;

		// The skill level picks one of four skill ids, so level 3 uses mci_specialskill3_id; any
		// level outside 1 to 4 keeps skillId at 0.
		uint skillId = 0;
		switch (cardSpecialSkillLevel) {
			case 1: skillId = cardInfo.mci_specialskill1_id; break;
			case 2: skillId = cardInfo.mci_specialskill2_id; break;
			case 3: skillId = cardInfo.mci_specialskill3_id; break;
			case 4: skillId = cardInfo.mci_specialskill4_id; break;
		}

		var skillDetail = MasterData.Get<Data.Gen.MstSpecialSkill>(skillId.ToString());
		// When no skill record is found, name and description are cleared so an earlier entry's
		// text does not remain.
		if (skillDetail == null) {
			this.SpecialName.text = string.Empty;
			this.SpecialDescription.text = string.Empty;
		}
		else {
			this.SpecialName.text = skillDetail.mss_name;
			this.SpecialDescription.text = skillDetail.mss_text;
		}

		// GetComponentInChildren skips inactive objects, and banners may be inactive here, so the
		// object is briefly activated and its earlier state restored.
		var active = gameObject.activeSelf;
		gameObject.SetActive(true);
		GetComponentInChildren<CharacterCardIcon>().SetCard(cardInfo, iconTexture);
		gameObject.SetActive(active);

		FriendName.SetActive(isFriend);
	}

	void Awake() {
		// Reparents the card icon under its holder once, when the object wakes.
		CardIcon.parent = CardIconParent;

		mInitSpecialLevel = SpecialLevel.text;
		mInitPlayerLevel = PlayerLevel.text;
	}

	IEnumerator DiableDetailButtons() {
		// Polls every frame until a CharacterDetailScene exists, then hides its Voice and View
		// icons once and stops.
		while (true) {
			var detail = FindObjectOfType<CharacterDetailScene>();
			if (detail == null) {
				yield return null;
				continue;
			}

			detail.transform.FindChild("UI Root/Icons/Voice").gameObject.SetActive(false);
			detail.transform.FindChild("UI Root/Icons/View").gameObject.SetActive(false);

			break;
		}
	}
}
