/*
 * Shows a detail dialog for one card: stats, skills, a profile, lock toggling, a full-size image
 * view, a small animated character and skill voice playback. A static Open call runs a coroutine
 * that loads the scene once, keeps its first instance as a hidden template, loads the card's
 * textures and voice clips, clones the template as a dialog and fills it through SetCard. The
 * coroutine then waits until the dialog goes away before releasing the assets and calling the
 * close callback, so clips stay usable for OnTapVoice the whole time. Tab taps go through
 * ChangePanel, which shares the detailOpened flag and panel states with the loupe and description
 * handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniLinq;
using Data.Player;

public class CharacterDetailScene : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned widgets of the spec tab; NoEffectColor is also reused by SetCardSkill to
    /// grey out skill levels the card has not reached.
    /// </summary>
    [Serializable]
    public class SpecUI
    {
        public UILabel HPLabel;
        public UILabel AttackLabel;
        public UILabel DefenseLabel;
        public UILabel RecoverLabel;
        public UILabel UnisonLabel;
        public UILabel SpeedLabel;

        public UILabel Cost0Label;
        public UILabel Cost1Label;
        public UILabel Cost2Label;
        public UILabel Cost3Label;
        public UILabel Cost4Label;
        public UILabel Cost5Label;

        public UILabel LSNameLabel;
        public UILabel LSDescriptionLabel;
        public Color NoEffectColor;
        public UISprite NoEffectIcon;
    }
    /// <summary>
    /// Inspector-assigned widgets of the skill tab, with one text, voice label and view-object list
    /// per skill level 1 to 4 (suffixes 0 to 3).
    /// </summary>
    [Serializable]
    public class SkillUI
    {
        public UISprite SelectBg;
        public List<Transform> SelectTransforms;
        public UILabel SkillName;
        public UILabel Skill0Text;
        public UILabel Skill0Voice;
        public UILabel Skill1Text;
        public UILabel Skill1Voice;
        public UILabel Skill2Text;
        public UILabel Skill2Voice;
        public UILabel Skill3Text;
        public UILabel Skill3Voice;
        public List<GameObject> Skill0ViewObjects;
        public List<GameObject> Skill1ViewObjects;
        public List<GameObject> Skill2ViewObjects;
        public List<GameObject> Skill3ViewObjects;

        public Color JustAttackColor;
        public UISprite JustAttackIcon;
        public Color DebuffColor;
        public UISprite DebuffIcon;
    }
    [Serializable]
    public class DescriptionUI
    {
        public UILabel Belong;
        public UILabel Profile;
        public UILabel Description;
    }

    public UITexture Image;
    public UITexture Background;
    public UISprite FrameL;
    public UISprite FrameR;
    public UISprite Rarity;
    public UILabel AliasLabel;
    public UILabel NameLabel;
    public UILabel TribeLabel;
    public UILabel CostLabel;
    public UILabel LevelLabel;
    public Transform CardTypeBg;
    public Transform CardTypeSkill;
    public Transform CardTypeLimitBreak;
    public Transform CardTypeSell;
    public UISprite Attribute;
    public UISprite TypeFront1;
    public UISprite TypeFront2;
    public UISprite TypeSide1;
    public UISprite TypeSide2;
    public UISprite TypeBehind1;
    public UISprite TypeBehind2;
    public UISprite SpecialForce;

    public UISprite Voice;
    public UISprite Loupe;

    public UIButton LockButton;
    public UIButton UnlockButton;
    public UIButton SpecButton;
    public UIButton SkillButton;
    public UIButton DescriptionButton;

    public Transform DetailPanel;
    public Transform SpecPanel;
    public Transform SkillPanel;
    public Transform DescriptionPanel;

    public SpecUI Spec;
    public SkillUI Skill;
    public DescriptionUI Description;

    /// <summary>
    /// Objects hidden while the full-size card image is shown by OnTapLoupe and shown again by
    /// OnTapCardViewClose.
    /// </summary>
    public List<Transform> ImageViewHidings;
    public UIButton CardViewCloseButton;

    /// <summary>
    /// Parent under which PutSDChar builds the animated character; ChangePanel hides it while the
    /// detail panel's open animation plays.
    /// </summary>
    public Transform SDCharStand;

    /// <summary>
    /// The first instance created by loading the scene, kept inactive and cloned for every dialog;
    /// OpenRoutine waits on it becoming non-null after the additive load.
    /// </summary>
    static CharacterDetailScene prefab;
    Card mCard;
    AssetLoader mAssets;
    /// <summary>
    /// Instantiated character object; it is set before PutSDChar's first yield after loading, so
    /// later description taps take the re-trigger branch instead of loading a second copy.
    /// </summary>
    GameObject SDChar;

    Animator mDetailPanelAnimator;
    /// <summary>
    /// True while the detail panel is shown; ChangePanel uses it to choose between opening the
    /// panel, switching tabs and closing.
    /// </summary>
    bool detailOpened = false;

    /// <summary>
    /// Chooses PvP instead of battle properness values when colouring leader and skill text.
    /// </summary>
    bool onPVP = false;

	static public void Open(Card card, System.Action onClose = null)
	{
		Debug.Log ("CharacterDetailScene.Open");

		// Errors thrown inside the routine, such as asset or load failures, are sent to
		// SceneManager.ErrorHandler rather than lost.
		Observable.FromCoroutine (() => OpenRoutine(card, onClose)).Subscribe (
            _ => { },
            ex => SceneManager.ErrorHandler (ex)
		);
	}
    static public void OpenOnPVP(Card card, System.Action onClose = null)
    {
        Debug.Log("CharacterDetailScene.Open");

        Observable.FromCoroutine(() => OpenRoutine(card, onClose, true)).Subscribe(
            _ => { },
            ex => SceneManager.ErrorHandler(ex)
        );
    }

	/// <summary>
	/// The outer using keeps the loaded assets alive until the dialog is closed, because the wait
	/// loop on the dialog sits inside it; the callback runs only after they are released.
	/// </summary>
	static IEnumerator OpenRoutine(Card card, System.Action onClose, bool onPVP = false)
	{
		using (var assets = new AssetLoader())
		{
			using (CommonUI.ShowLoadingIndicator ())
			{
				// Only the first open loads the scene; Awake of its instance sets prefab, so the
				// loop waits frames until that has happened.
				if(prefab == null)
				{
					yield return Application.LoadLevelAdditiveAsync("CharacterDetailScene");
					while(prefab == null)
						yield return null;
				}
				yield return AtlasController.SetupAtlases(prefab.gameObject.transform).StartAsCoroutine();

				var cardInfo = card.GetInfo();
				assets.Add(cardInfo.GetImagePath());
				assets.Add(cardInfo.GetBgPath());
				// Queues the voice clip of each skill level from the card's limit down to 1; for
				// example a limit of 3 queues levels 3, 2 and 1. OnTapVoice later looks them up by
				// path.
				for(int limitSkill = cardInfo.GetLimitSkillLevel(); limitSkill >= 1; limitSkill--)
				{
					assets.Add(card.GetSkillInfo(limitSkill).GetVoicePath());
				}
				assets.Load();

				while(!assets.isDone) yield return null;
				// Throwing here leaves the using blocks, so the indicator and loader are disposed
				// and no dialog is opened.
				if(assets.error != null)
					throw assets.error;
			}
			var scene = CommonUI.OpenDialog (prefab.gameObject).GetComponent<CharacterDetailScene> ();
            scene.onPVP = onPVP;
			scene.SetCard (card, assets);
			// The check for null covers the dialog being destroyed, and the check on enabled
			// covers it being disabled; either ends the wait.
			while (scene != null && scene.enabled)
				yield return null;
		}
		if (onClose != null)
			onClose ();
	}

	void Awake()
	{
		// The body runs only for the instance that becomes the template; dialogs cloned from it
		// find prefab already set and skip it.
		if (prefab == null)
		{
			prefab = this;	// 自分をprefabと書いておくが、別物である
			// Strips the scene's own root, panel, rigidbody and UI camera so the template can be
			// placed under another UI root as a dialog, and deactivates it so the template itself
			// never shows.
			var originalObj = GetComponentInChildren<UIRoot>().gameObject;
			originalObj.transform.localScale = Vector3.one;
			Destroy(originalObj.GetComponent<UIRoot>());
			Destroy(originalObj.GetComponent<UIPanel>());
			Destroy(originalObj.GetComponent<Rigidbody>());
			Destroy(originalObj.GetComponentInChildren<UICamera>().gameObject);
			gameObject.SetActive(false);
			EventDelegate.Add(LockButton.onClick, OnTapLock);
			EventDelegate.Add(UnlockButton.onClick, OnTapLock);
			NGUITools.AddWidgetCollider(LockButton.gameObject);
			NGUITools.AddWidgetCollider(UnlockButton.gameObject);
			EventDelegate.Add(SpecButton.onClick, OnTapSpec);
			EventDelegate.Add(SkillButton.onClick, OnTapSkill);
			EventDelegate.Add(DescriptionButton.onClick, OnTapDescription);
			EventDelegate.Add(CardViewCloseButton.onClick, OnTapCardViewClose);
			NGUITools.AddWidgetCollider(Loupe.gameObject);
			var loupeTrigger = Loupe.gameObject.AddComponent<UIEventTrigger>();
			EventDelegate.Add(loupeTrigger.onClick, OnTapLoupe);
			NGUITools.AddWidgetCollider(Voice.gameObject);
			var voiceTrigger = Voice.gameObject.AddComponent<UIEventTrigger>();
			EventDelegate.Add(voiceTrigger.onClick, OnTapVoice);
		}
	}

    void OnDestroy()
    {
        // Clearing the reference makes the next Open load the scene again instead of cloning a
        // destroyed object.
        if (prefab == this)
            prefab = null;
    }

	void SetCard(Card card, AssetLoader assets)
	{
		mCard = card;
		mAssets = assets;

        mDetailPanelAnimator = DetailPanel.GetComponent<Animator>();

		var cardInfo = card.GetInfo ();
		// Maps rarity 1 to 4 onto a sprite suffix by index, so rarity 3 gives "sr"; values outside
		// that range give an empty suffix. The attribute line does the same for ids 1 to 5.
		var rarityString = 1 <= cardInfo.mci_rarity && cardInfo.mci_rarity <= 4 ? new[]{ "n", "r", "sr", "ssr" } [(int)cardInfo.mci_rarity-1] : string.Empty;
		var attributeString = 1 <= cardInfo.mci_attribute_id && cardInfo.mci_attribute_id <= 5 ? new[]{ "hi", "mizu", "ki", "hikari", "yami" } [cardInfo.mci_attribute_id-1] : string.Empty;

		Image.mainTexture = assets.Get (cardInfo.GetImagePath ()) as Texture;
		Background.mainTexture = assets.Get (cardInfo.GetBgPath ()) as Texture;
        // Card type 2 uses its own rarity sprite prefix and a fixed frame; other types build the
        // frame from rarity, so rarity 3 gives "card_sr_frame_L" and "card_sr_frame_R".
        Rarity.spriteName = string.Format(cardInfo.mci_card_type_id == 2u ? "rarity_boueikouken_{0}" : "rarity_{0}", rarityString);
        string frame = string.Empty;
        if (cardInfo.mci_card_type_id != 2u)
        {
            frame = string.Format("card_{0}_frame", rarityString);
        }
        else
        {
            frame = "card_boueikouken_frame";
        }
		FrameL.spriteName = frame + "_L";
		FrameR.spriteName = frame + "_R";
		AliasLabel.text = cardInfo.mci_alias;
		NameLabel.text = cardInfo.mci_name;
		TribeLabel.text = 
			cardInfo.mci_race == 1 ? "吸血鬼" :
			cardInfo.mci_race == 2 ? "ヨハネ" :
			cardInfo.mci_race == 3 ? "人間" :
			cardInfo.mci_race == 4 ? "鬼" :
			string.Empty;
		CostLabel.text = cardInfo.mci_teamcost.ToString();
		LevelLabel.text = string.Format("{0}/{1}", card.Level, card.MaxLevel);
        // Types 3, 4 and 5 each show one type marker; any other type hides the shared marker
        // background instead.
        if (cardInfo.mci_card_type_id == 3)
        {
            CardTypeLimitBreak.gameObject.SetActive(true);
        }
        else if (cardInfo.mci_card_type_id == 4)
        {
            CardTypeSkill.gameObject.SetActive(true);
        }
        else if (cardInfo.mci_card_type_id == 5)
        {
            CardTypeSell.gameObject.SetActive(true);
        }
        else
        {
            CardTypeBg.gameObject.SetActive(false);
        }
		Attribute.spriteName = string.Format("card_zokusei_{0}_icon" , attributeString);
		TypeFront1.gameObject.SetActive(cardInfo.mci_best_place_flont1 == 1);
		TypeFront2.gameObject.SetActive(cardInfo.mci_best_place_flont2 == 1);
		TypeSide1.gameObject.SetActive(cardInfo.mci_best_place_side1 == 1);
		TypeSide2.gameObject.SetActive(cardInfo.mci_best_place_side2 == 1);
		TypeBehind1.gameObject.SetActive(cardInfo.mci_best_place_behind1 == 1);
		TypeBehind2.gameObject.SetActive(cardInfo.mci_best_place_behind2 == 1);
		// The badge shows when any entry's start and end bounds, both inclusive, contain the
		// current time from WebAPI.Time.Now.
		SpecialForce.gameObject.SetActive(
            CardSpecialForce.Get(card.CardId).Any(x => x.startDate <= WebAPI.Time.Now && WebAPI.Time.Now <= x.endDate)
		);

        // Cards not held in PlayerData.Card get no lock buttons. Otherwise exactly one shows:
        // LockButton when protected, UnlockButton when not, and both call OnTapLock.
        if (!PlayerData.Card.ContainsKey(card.Id))
        {
            LockButton.gameObject.SetActive(false);
            UnlockButton.gameObject.SetActive(false);
        }
        else
        {
            LockButton.gameObject.SetActive(card.Protected);
            UnlockButton.gameObject.SetActive(!card.Protected);
        }

		// The three tabs are filled once here; the panels themselves stay hidden until a tab is
		// tapped.
		SetCardSpec(card);
		SetCardSkill(card);
		SetCardDescription(card);
	}

	void SetCardSpec(Card card)
	{
		var cardInfo = card.GetInfo ();
		Spec.HPLabel.text = card.GetHitpoint().ToString();
		Spec.AttackLabel.text = card.GetAttack().ToString();
		Spec.DefenseLabel.text = card.GetDefense().ToString();
		Spec.RecoverLabel.text = card.GetRecover().ToString();
		Spec.UnisonLabel.text = card.GetUnison().ToString();
		Spec.SpeedLabel.text = card.GetSpeed().ToString();

		Spec.Cost0Label.text = cardInfo.mci_sortiecost_lv0.ToString();
		Spec.Cost1Label.text = cardInfo.mci_sortiecost_lv1.ToString();
		Spec.Cost2Label.text = cardInfo.mci_sortiecost_lv2.ToString();
		Spec.Cost3Label.text = cardInfo.mci_sortiecost_lv3.ToString();
		Spec.Cost4Label.text = cardInfo.mci_sortiecost_lv4.ToString();
		Spec.Cost5Label.text = cardInfo.mci_sortiecost_lv5.ToString();


        var leaderSkillInfo = cardInfo.GetLeaderSkill();
        // With no leader skill both labels are cleared.
        if (leaderSkillInfo == null)
        {
            Spec.LSNameLabel.text = Spec.LSDescriptionLabel.text = string.Empty;
        }
        else
        {
            Spec.LSNameLabel.text = leaderSkillInfo.mls_name;
            Spec.LSDescriptionLabel.text = leaderSkillInfo.mls_text;

            var proper = onPVP ? leaderSkillInfo.GetPropernessInPvP() : leaderSkillInfo.GetPropernessInBattle();
            // A properness value of 2 marks the leader skill as having no effect in the current
            // mode, shown with NoEffectColor and the icon; any other value gets white text.
            if (proper != 2)
            {
                Spec.LSDescriptionLabel.color = Color.white;
                Spec.NoEffectIcon.gameObject.SetActive(false);
            }
            else
            {
                Spec.LSDescriptionLabel.color = Spec.NoEffectColor;
                Spec.NoEffectIcon.gameObject.SetActive(true);
            }
        }
	}

	void SetCardSkill(Card card)
	{
        List<string> voiceKey = new List<string>();

		var skillInfo = card.GetSkillInfo ();
		if (skillInfo == null)
			Skill.SelectBg.gameObject.SetActive (false);
		else
		{
			Skill.SkillName.text = skillInfo.mss_name;
			// Moves the selection background to the entry for the current skill level, so
			// SkillLevel must be between 1 and the number of SelectTransforms.
			Skill.SelectBg.transform.localPosition = Skill.SelectTransforms [card.SkillLevel - 1].localPosition;
		}

		var limitSkill = card.GetInfo().GetLimitSkillLevel();
		foreach(var i in Enumerable.Range(0, 4))
		{
			UILabel levelText = null;
			UILabel levelVoice = null;
			List<GameObject> levelViewObjects = null;
			if(i == 0)
			{
				levelText = Skill.Skill0Text;
				levelVoice = Skill.Skill0Voice;
				levelViewObjects = Skill.Skill0ViewObjects;
			}
			else if(i == 1)
			{
                levelText = Skill.Skill1Text;
				levelVoice = Skill.Skill1Voice;
				levelViewObjects = Skill.Skill1ViewObjects;
			}
			else if(i == 2)
			{
                levelText = Skill.Skill2Text;
				levelVoice = Skill.Skill2Voice;
				levelViewObjects = Skill.Skill2ViewObjects;
			}
			else if(i == 3)
			{
                levelText = Skill.Skill3Text;
				levelVoice = Skill.Skill3Voice;
				levelViewObjects = Skill.Skill3ViewObjects;
			}

			// Levels above the card's limit are hidden; with a limit of 2, levels 1 and 2 show and
			// levels 3 and 4 are hidden.
			if(i+1 > limitSkill)
			{
				foreach(var viewObj in levelViewObjects)
					viewObj.SetActive(false);
			}
			else
			{
				foreach(var viewObj in levelViewObjects)
					viewObj.SetActive(true);

				var skill = card.GetSkillInfo(i+1);
				levelText.text = skill.mss_text;
				levelVoice.text = skill.mss_voice_text;
                if (!string.IsNullOrEmpty(skill.mss_voice_key)) voiceKey.Add(skill.mss_voice_key);

                // Properness 1 and 3 get their own colours and other values white. The two icons
                // are set again on each visible level, so after the loop they reflect the highest
                // shown level.
                var proper = onPVP ? skill.GetPropernessInPvP() : skill.GetPropernessInBattle();
                switch( proper )
                {
                    case 1:
                        levelText.color = Skill.JustAttackColor;
                        break;
                    case 3:
                        levelText.color = Skill.DebuffColor;
                        break;
                    case 2:
                    default:
                        levelText.color = Color.white;
                        break;
                }
                Skill.JustAttackIcon.gameObject.SetActive(proper == 1);
                Skill.DebuffIcon.gameObject.SetActive(proper == 3);

                // Levels above the card's current skill level are greyed out, overriding the
                // properness colour; with SkillLevel 2 and a limit of 4, levels 3 and 4 are
                // greyed.
                if (card.SkillLevel < i + 1)
                {
                    levelText.color = Spec.NoEffectColor;
                    levelVoice.color = Spec.NoEffectColor;
                }
			}
		}

        // ボイスボタンを設定
        {
            var voiceButton = Voice.GetComponent<UIButton>();
            // Only the number of collected voice keys matters here: no keys selects the off
            // sprites for both states.
            if (voiceKey.Count == 0)
            {
                voiceButton.normalSprite = "voice_icon_off";
                voiceButton.pressedSprite = "voice_icon_off";
            }
            else
            {
                voiceButton.normalSprite = "voice_icon";
                voiceButton.pressedSprite = "voice_icon_on";
            }
        }
	}

	void SetCardDescription(Card card)
	{
		var cardInfo = card.GetInfo ();
		Description.Belong.text = cardInfo.mci_community;
		// For age, height and weight a positive value is shown as is, a negative value is negated
		// and prefixed with 推定, and 0 becomes ？？？. Height and weight are in tenths, formatted with
		// decimal division, so 1575 gives "157.5cm" and -480 gives "推定48.0kg". A birthday of "0"
		// and blood types outside 1 to 4 also show ？？？.
		Description.Profile.text = string.Format(
			"年齢　　{0}\n誕生日　{1}\n身長　　{2}\n体重　　{3}\n血液型　{4}",
			cardInfo.mci_age != 0 ?
				cardInfo.mci_age > 0 ? 
					string.Format("{0}歳", cardInfo.mci_age) :
					string.Format("推定{0}歳", -cardInfo.mci_age) :
                "？？？",
			cardInfo.mci_birthday != "0" ? string.Format ("{0}", cardInfo.mci_birthday) : "？？？",
			cardInfo.mci_height != 0 ?
				cardInfo.mci_height > 0 ? 
					string.Format("{0:0.0}cm", cardInfo.mci_height / 10m) :
					string.Format("推定{0:0.0}cm", -cardInfo.mci_height / 10m) :
                "？？？",
			cardInfo.mci_weight != 0 ?
				cardInfo.mci_weight > 0 ? 
					string.Format("{0:0.0}kg", cardInfo.mci_weight / 10m) :
					string.Format("推定{0:0.0}kg", -cardInfo.mci_weight / 10m) :
                    "？？？",
			cardInfo.mci_blood_type == 1 ? "Ａ型" :
			cardInfo.mci_blood_type == 2 ? "Ｂ型" :
			cardInfo.mci_blood_type == 3 ? "Ｏ型" :
            cardInfo.mci_blood_type == 4 ? "ＡＢ型" :
            "？？？"
		);
		Description.Description.text = cardInfo.mci_text;
	}

	public void OnTapLock()
	{
        SoundManager.Play(SoundID.SE_0002, false, 2);
		Observable.ToObservable (LockRoutine ()).Subscribe (
			_ => { },
			ex => SceneManager.ErrorHandler (ex)
		);
	}

	IEnumerator LockRoutine()
	{
		using (CommonUI.ShowLoadingIndicator ())
		{
            var cardId = mCard.Id;
			// Sends the opposite of the current flag, 1 to protect and 0 to unprotect.
			var protectFlag = mCard.Protected ? 0 : 1;
			var api = new WebAPI.Gen.SetCardProtectFlag (cardId, protectFlag);
			api.Call ();
			while (!api.isDone)
				yield return null;

			// On failure the error is thrown before the local flag and buttons change, so they
			// keep matching the server's last accepted state.
			if (api.error != null)
				throw api.error;

			mCard.Protected = !mCard.Protected;
            LockButton.gameObject.SetActive(mCard.Protected);
            UnlockButton.gameObject.SetActive(!mCard.Protected);
		}
	}

	public void OnTapSpec()
	{
		ChangePanel (SpecPanel, SpecButton);
	}

	public void OnTapSkill()
	{
		ChangePanel (SkillPanel, SkillButton);
	}

	/// <summary>
	/// Runs only when ChangePanel left the description panel visible; tapping it again to close
	/// skips the character logic.
	/// </summary>
	public void OnTapDescription()
	{
		ChangePanel (DescriptionPanel, DescriptionButton);
		if (DescriptionPanel.gameObject.activeSelf)
		{
			if(SDChar == null)
            {
                // The first time, the character is loaded and placed by PutSDChar, which also
                // starts its wait motion.
                Observable.FromCoroutine(PutSDChar).Subscribe(_ => {},
                    ex => SceneManager.ErrorHandler(ex));
            }
            else
            {
                // Playfielに配置済みの場合、アニメーションを再生成
                Observable.EveryUpdate().Where(_ => SDChar != null && DescriptionPanel.gameObject.activeSelf)
                    .SkipWhile(_ => !SDChar.activeInHierarchy).Take(1).Subscribe(_ => {

                        var animation = SDChar.GetComponent<Animator>();
                        var motion = MasterData.Get<Data.Gen.MstCardMotion>(mCard.GetInfo().mci_motion_id.ToString());

                        animation.SetTrigger(string.Format(motion.mcm_wait_motion_key, 1));
                    });
            }
		}
	}

	void ChangePanel(Transform targetPanel, UIButton targetButton)
	{
        SoundManager.Play(SoundID.SE_0015, false, 2);
        // Tapping the tab of the panel already shown closes the whole detail panel and returns.
        // Tapping another tab while open falls through to the switch below.
        if (detailOpened)
        {
            if (targetPanel.gameObject.activeSelf)
            {
                detailOpened = false;
                targetButton.normalSprite = "button_tab";
                targetPanel.gameObject.SetActive(false);
                mDetailPanelAnimator.Play("CharacterDetailPanelClose");
                return;
            }
        }
        else
        {
            // Opening the panel hides the character stand until the open animation ends. The
            // one-frame delay lets the animator reach the state started by Play before it is
            // checked; the stand reappears once the state is no longer the open animation or its
            // normalized time has reached 1.
            detailOpened = true;
            DetailPanel.gameObject.SetActive(true);
            mDetailPanelAnimator.Play("CharacterDetailPanelOpen");
            SDCharStand.gameObject.SetActive(false);
            Observable.EveryUpdate().Where(_ => mDetailPanelAnimator != null)
                .DelayFrame(1, FrameCountType.Update)
                .Select(_ => mDetailPanelAnimator.GetCurrentAnimatorStateInfo(0))
                .SkipWhile(x => x.IsName("CharacterDetailPanelOpen") && x.normalizedTime < 1)
                .Take(1)
                .Subscribe(_ => {
                    SDCharStand.gameObject.SetActive(true);
                    if (SDChar != null)
                    {
                        // Moves the wrapper by the negative of the PlayerTransform child's local
                        // position so that point lands on the stand's origin; the Effects child is
                        // then moved to the PlayerTransform position.
                        var container = SDChar.transform.parent;
                        var playerPos = SDChar.transform.FindChild("PlayerTransform");
                        if (container != null && playerPos != null)
                            container.localPosition = playerPos.localPosition * -1f;
                        var effectContainer = SDChar.transform.FindChild("Effects");
                        if (effectContainer != null)
                            effectContainer.localPosition = playerPos.localPosition;
                    }
                });


        }

        // Hides and resets the tab of whichever other panel is showing, so at most one of the
        // three panels stays active.
        if (SpecPanel != targetPanel && SpecPanel.gameObject.activeSelf)
        {
            SpecPanel.gameObject.SetActive(false);
            SpecButton.normalSprite = "button_tab";
        }
        if (SkillPanel != targetPanel && SkillPanel.gameObject.activeSelf)
        {
            SkillPanel.gameObject.SetActive(false);
            SkillButton.normalSprite = "button_tab";
        }
        if (DescriptionPanel != targetPanel && DescriptionPanel.gameObject.activeSelf)
        {
            DescriptionPanel.gameObject.SetActive(false);
            DescriptionButton.normalSprite = "button_tab";
        }
        // The same repositioning as after the open animation, applied on a tab switch when the
        // panel is already open.
        if (!targetPanel.gameObject.activeSelf)
        {
            targetPanel.gameObject.SetActive(true);
            targetButton.normalSprite = "button_tab_on";
            if (SDChar != null)
            {
                var container = SDChar.transform.parent;
                var playerPos = SDChar.transform.FindChild("PlayerTransform");
                if (container != null && playerPos != null)
                    container.localPosition = playerPos.localPosition * -1f;
                var effectContainer = SDChar.transform.FindChild("Effects");
                if (effectContainer != null)
                    effectContainer.localPosition = playerPos.localPosition;
            }
        }
	}


    IEnumerator PutSDChar()
    {
		using (CommonUI.ShowLoadingIndicator ())
        {
            // This loader is released at the end of the block; only the object instantiated from
            // its prefab is kept in SDChar.
            using (var assets = new AssetLoader())
            {
                var SDCharPath = mCard.GetInfo().GetSDCharPath();
                assets.Add(SDCharPath);
                assets.Load();

                while (!assets.isDone) yield return null;
                if (assets.error != null)
                    throw assets.error;

                // A named wrapper sits between the stand and the character, and it is the parent
                // that ChangePanel moves to centre the character.
                var SDCharWrapper = NGUITools.AddChild(SDCharStand.gameObject);
                SDCharWrapper.name = "SDCharWrapper";
                var sdcharObj = assets.Get(SDCharPath) as GameObject;
                SDChar = NGUITools.AddChild(SDCharWrapper, sdcharObj);
                // Puts the character on the stand's layer so it is drawn with the rest of the
                // stand.
                NGUITools.SetLayer(SDChar, SDCharStand.gameObject.layer);

                yield return null;

                var animator = SDChar.GetComponent<Animator>();
                if (animator == null)
                    Debug.LogWarning("Animator is null");
                else
                {
                    // Waits until the character is active in the hierarchy, which can be delayed
                    // while the stand is hidden during the panel animation, before firing the
                    // wait-motion trigger.
                    while(!SDChar.activeInHierarchy)
                        yield return null;
                    
                    var motion = MasterData.Get<Data.Gen.MstCardMotion>(mCard.GetInfo().mci_motion_id.ToString());
                    animator.SetTrigger(string.Format(motion.mcm_wait_motion_key, 1));
                }
                yield return null;

                // Shifts every widget of the character above the dialog's existing depths; with a
                // next depth of 40 a widget at depth 2 becomes 42.
                int addDepth = NGUITools.CalculateNextDepth(gameObject);
                foreach (var widget in SDChar.GetComponentsInChildren<UIWidget>())
                {
                    widget.depth += addDepth;
                }
            }
        }
    }

	// カードをフルサイズで表示
	public void OnTapLoupe()
	{
        SoundManager.Play(SoundID.SE_0015, false, 2);
        // Closes the detail panel and resets all tab sprites without deactivating the tab panels
        // themselves; the close button brings back only the hidden objects, not the panel.
        DetailPanel.gameObject.SetActive(false);
        detailOpened = false;
        SpecButton.normalSprite = "button_tab";
        SkillButton.normalSprite = "button_tab";
        DescriptionButton.normalSprite = "button_tab";
		CardViewCloseButton.gameObject.SetActive(true);
		foreach (var transform in ImageViewHidings)
			transform.gameObject.SetActive(false);
	}

	// フルサイズ表示から戻る
	public void OnTapCardViewClose()
	{
        
		CardViewCloseButton.gameObject.SetActive(false);
		foreach (var transform in ImageViewHidings)
			transform.gameObject.SetActive(true);
	}

    /// <summary>
    /// One-based skill level whose voice plays on the next tap.
    /// </summary>
    int currentVoice = 1;
    SoundManager.SoundHandle currentVoiceHandle;

    public void OnTapVoice()
    {
        // If no level from 1 to 4 has a voice key, plays a short sound and leaves the current
        // voice and the counter unchanged.
        if(!Enumerable.Range(1,4).Select(x => mCard.GetSkillInfo(x)).Where(x => x != null).Any(x => !string.IsNullOrEmpty(x.mss_voice_key)))
        {
            SoundManager.Play(SoundID.SE_0003, false, 2);
            return;
        }
        // Stops the previous voice so only one plays at a time.
        if (currentVoiceHandle != null)
        {
            currentVoiceHandle.Stop();
            currentVoiceHandle = null;
        }
        
        var skillInfo = mCard.GetSkillInfo(currentVoice);
        var path = skillInfo.GetVoicePath();
        if (!string.IsNullOrEmpty(path))
        {
            // The clip comes from the assets loaded in OpenRoutine, which stay loaded until the
            // dialog closes; a missing clip just plays nothing.
            var clip = mAssets.Get(path) as AudioClip;
            if(clip != null)
                currentVoiceHandle = SoundManager.Play(clip, true, 1);
        }
        
        // Cycles through levels up to the lower of the limit and the current skill level; with a
        // limit of 4 and SkillLevel 2 the order is 1, 2, 1, 2.
        ++currentVoice;
        if (currentVoice > mCard.GetInfo().GetLimitSkillLevel() || currentVoice > mCard.SkillLevel)
            currentVoice = 1;
    }
}
