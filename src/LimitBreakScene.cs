/*
 * Confirmation screen for limit-breaking one base card with chosen material cards.
 * LimitBreakSceneContext holds the base card and the materials, and its constructor drops every
 * material whose CheckState is not Selectable. LimitBreakScene shows the base card's image,
 * attribute, rarity, level and skill, an icon for each material plus one free slot, a probability
 * label, and the gold cost summed from LimitBreakSolver. OK checks the materials and gold, starts
 * CardLimitBreak and hands the running request to LimitBreakMovieScene. Unload waits for that
 * request and rethrows its error, while back and add pass the material list on to the selection
 * scenes.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Data.Gen;
using Data.Player;
using WebAPI.Gen;

public class LimitBreakSceneContext : CharacterSceneContextBase
{
    public Data.Player.Card baseCard { get; set; }
    public List<Data.Player.Card> feedCards { get; set; }

    /// <summary>
    /// CheckState tests these in a fixed order, and the first match wins.
    /// </summary>
    private enum State
    {
        Base,
        OtherAttribute,
        OtherSkill,
        SkillLimited,
        UsingParty,
        Protected,
        Selected,
        Full,
        Selectable,
    }

    public LimitBreakSceneContext(CharacterSceneContextBase prev, Data.Player.Card baseCard, List<Data.Player.Card> feedCards)
    {
        // baseCard must be assigned before the RemoveAll below, because CheckState compares every
        // material against it.
        this.baseCard = baseCard;
        this.feedCards = feedCards;

        // Lets callers pass null, as LimitBreakMovieScene.BackScene does.
        if (this.feedCards == null) this.feedCards = new List<Data.Player.Card>();

        // RemoveAll filters the passed list in place, so the caller's list loses the same entries.
        this.feedCards.RemoveAll((card) => CheckState(card) != State.Selectable);

        this.InheritAssetsFrom(prev);
    }

    private State CheckState(Data.Player.Card card)
	{
		// Members of every regular party plus the PvP party, without empty slots. This is rebuilt
		// for each card checked.
		var party = PlayerData.Party.Values.Concat(new[] { PlayerData.PvpParty })
		                      .SelectMany(x => x.GetMembers()).Where(x => x != null);
		var mstCard = card.GetInfo();
		var mstBase = baseCard.GetInfo();

		if (baseCard == card) return State.Base;
        // A card-type-4 material must share the base's attribute id. Because this runs first, a
        // type-4 material of another attribute is OtherAttribute even if it is also in a party.
        if (mstCard.mci_card_type_id == 4 && mstCard.mci_attribute_id != mstBase.mci_attribute_id) return State.OtherAttribute;
        // Once the base's MaxLevel has reached mcs_limitlevel, non-type-4 materials are accepted
        // only with the same mci_id as the base.
        if (baseCard.MaxLevel >= baseCard.GetMaster().mcs_limitlevel && mstCard.mci_card_type_id != 4 && mstCard.mci_id != mstBase.mci_id) return State.OtherSkill;
        // Type-4 materials are refused once the base's SkillLevel is at GetLimitSkillLevel.
        if (baseCard.SkillLevel >= mstBase.GetLimitSkillLevel() && mstCard.mci_card_type_id == 4) return State.SkillLimited;
        if (party.Contains(card)) return State.UsingParty;
        if (card.Protected) return State.Protected;

        return State.Selectable;
    }

    protected override string[] RequireAssets 
    {
        get
        {
            // Only the base card's image is required, even though material icons are also read
            // through Get in Init.
            return new string[] { baseCard.GetInfo().GetImagePath() };
        }
    }
}

public class LimitBreakScene : MonoBehaviour, IScene, IScene<LimitBreakSceneContext>
{
    public UITexture BaseCharacterTexture;
    public PlayerCardIcon[] FeedCards;
    public UILabel[] ProbabilityLabels;
    public UISprite Rarity;
    public UILabel AliasLabel;
    public UILabel NameLabel;
    public UILabel LevelBeforeLabel;
    public UILabel LevelAfterMaxLabel;
    public UILabel LevelAfterMinLabel;
    public UILabel SkillNameLabel;
    public UILabel SkillLevelLabel;
    public UILabel SkillTextLabel;
    public UILabel GoldLabel;
    public GameObject MessageDialogPrefab;
    public UISprite[] SkillLevelGauge;
    public UIButton OKButton;
    public GameObject GrowArrowLevel;
    public GameObject GrowArrowMaterial;
    public UISprite AttributeMark;
    public GameObject SkillUpMark;
    public GameObject MaxLevelDialogPrefab;

    private GameObject MaxLevelDialog;

    /// <summary>
    /// The summed gold cost of all materials. Init resets it, and OnTapOK checks it and sends it
    /// with the request.
    /// </summary>
    private int mCost;

    /// <summary>
    /// Set only by OnTapOK; Unload waits on it.
    /// </summary>
    private CardLimitBreak limitBreakApi;

    private LimitBreakSceneContext mContext;

    public LimitBreakSceneContext Context { get { return mContext; } }

    public void SetContext(LimitBreakSceneContext context)
    {
        mContext = context;
    }

    public IEnumerator Init()
    {
        var mstCard = mContext.baseCard.GetInfo();

        var rarity = mContext.baseCard.GetInfo().mci_rarity;
        var mstCardStatus = mContext.baseCard.GetMaster();

        var baseCardInfo = mContext.baseCard.GetInfo();

        BaseCharacterTexture.mainTexture = mContext.Get(baseCardInfo.GetImagePath()) as Texture;
        BaseCharacterTexture.MakePixelPerfect();
        // Fits the image to a 237x168 box, or by width 237 when it is taller than wide.
        var mode = AdjustMode.FitOutside(new Vector2(237, 168));
        if (BaseCharacterTexture.width < BaseCharacterTexture.height)
            mode = AdjustMode.FitWidthOutside(237);
        UITextureUtil.AdjustTexture(BaseCharacterTexture, mode);
        
        var trig = BaseCharacterTexture.gameObject.AddMissingComponent<UIEventTrigger>();
        // A long press on the base image opens its detail view.
        var longPress = BaseCharacterTexture.gameObject.AddMissingComponent<UILongPress>();
        EventDelegate.Set(longPress.onLongPress, () =>
        {
            SoundManager.Play(SoundID.SE_0006);
            CharacterDetailScene.Open(mContext.baseCard);
        });

        for (int i = 0; i < FeedCards.Length; ++i)
        {
            // The chosen materials and the next free slot are shown: with 2 materials, slots 0 to 2
            // are active.
            FeedCards[i].gameObject.SetActive(i <= mContext.feedCards.Count);
        }

        // 確率
        for (int i = 0; i < ProbabilityLabels.Length; ++i)
        {
            // For example, 0 to 4 materials give index 0, 5 to 8 give 1, and 9 gives 2. Only the
            // label at that index is shown, and none is shown if the index is past the array.
            var feedCount = Mathf.FloorToInt(mContext.feedCards.Count/4.5f);
            ProbabilityLabels[i].gameObject.SetActive(i == feedCount);
        }

        var attributeSprite = "";
        // Attribute ids not listed here leave the sprite name empty.
        switch (mstCard.mci_attribute_id)
        {
            case 1: attributeSprite = "cmn_03_03_arrow_fire"; break;
            case 2: attributeSprite = "cmn_03_03_arrow_wind"; break;
            case 4: attributeSprite = "cmn_03_03_arrow_water"; break;
            case 3: attributeSprite = "cmn_03_03_arrow_earth"; break;
        }
        AttributeMark.spriteName = attributeSprite;

        NameLabel.text = mstCard.mci_name;
        AliasLabel.text = mstCard.mci_alias;

        // レアリティの星
        var rarityStarHeight = rarity * 23;
        // Height grows by 23 per rarity; rarity 3 gives 69.
        Rarity.SetRect(Rarity.x, Rarity.y, Rarity.width, rarityStarHeight);

        // レベル最大は最大レベルを表示
        if (mContext.baseCard.Level == mContext.baseCard.GetMaster().mcs_maxlevel)
        {
            LevelBeforeLabel.text = mstCardStatus.mcs_maxlevel.ToString();
        }
        else
        {
            LevelBeforeLabel.text = mContext.baseCard.Level.ToString();
        }
        // 増えるレベル
        // 増えるレベル Minだけ指定で初期化
        LevelAfterMinLabel.text = LevelBeforeLabel.text;

        var skillInfo = mContext.baseCard.GetSkillInfo();
        SkillNameLabel.text = skillInfo.mss_name;

        // スキルレベル
        var maxSkillLevel = mContext.baseCard.GetInfo().GetLimitSkillLevel();
        // Shown as current/limit, for example 2/5.
        SkillLevelLabel.text = string.Format("{0}/{1}", mContext.baseCard.SkillLevel, maxSkillLevel);

        // スキルテキスト
        SkillTextLabel.text = skillInfo.mss_text;

        // 必要ゴールド初期化
        GoldLabel.text = "0";
        mCost = 0;

        // フィードのチェック
        for (int i = 0; i < mContext.feedCards.Count; ++i)
        {
            var feed = mContext.feedCards[i];
            FeedCards[i].Init(feed, mContext.Get(feed.GetInfo().GetIconPath()) as Texture,
                              (icon, card) =>
                              {
                                  // フィード側のアイコンを選択したときのみ詳細表示
                                  icon.SetEvents((cc) => OnTapAdd());
                              });
            // コストを足す
            mCost += LimitBreakSolver.MathProbability(mContext.baseCard, feed).cost;
        }
        GoldLabel.text = mCost.ToString("#,0");

        NGUITools.AddMissingComponent<GradientIcon>(
            SkillLevelGauge[0].gameObject, true).SetPreset(GradientIconPreset.SkillLevelGauge);
        yield break;
    }

    public IEnumerator Unload()
    {
        // Waits for the request started by OnTapOK and rethrows its error from this iterator when
        // it fails.
        if (limitBreakApi != null)
        {
            while (!limitBreakApi.isDone) yield return null;
            if (limitBreakApi.error != null) throw limitBreakApi.error;
        }
        yield break;
    }

    public IEnumerator Dispose()
    {
		mContext.Dispose();
		yield break;
    }

    public void onTapBaseCharacter()
    {
        SoundManager.Play(SoundID.SE_0006);
        BackScene();
    }

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);
        BackScene();
    }

	void BackScene()
    {
        // The base-selection context gets the same list object, not a copy.
        var context = new LimitBreakSelectBaseSceneContext(mContext);
        context.feedCards = mContext.feedCards;
		SceneManager.ChangeScene("LimitBreakSelectBaseScene", context);
    }

    public void OnTapOK()
    {
        SoundManager.Play(SoundID.SE_0002);
        // コストが足りているかチェックする
        if (mContext.feedCards.Count == 0)
        {
            var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
            dialog.SetMessage(string.Empty, "トレーニングキャラクターがセットされていません。");
            dialog.AddButton("はい", () => dialog.Close(), "bule");
            return;
        }

        if (mCost > PlayerData.Status.Gold)
        {
            var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
            dialog.SetMessage(string.Empty, "ゴールドが不足しています。");
            dialog.AddButton("はい", () => dialog.Close(), "bule");
            return;
        }

        // 限界突破
        var api = new CardLimitBreak(mContext.baseCard.Id, mContext.feedCards.Select(x => x.Id).ToArray(), mCost);
        api.Call();
        limitBreakApi = api;

        // baseCard and api are set after construction but before the movie context's
        // RequireAssets, which depends on them, is read.
        var context = new LimitBreakMovieSceneContext(mContext);
        context.baseCard = mContext.baseCard;
        context.api = api;
        SceneManager.ChangeScene("LimitBreakMovieScene", context);
    }

    public void OnTapAdd()
    {
        SoundManager.Play(SoundID.SE_0006);
        var context = new LimitBreakSelectFeedSceneContext(mContext);
        context.baseCard = mContext.baseCard;
        // The feed-selection scene shares this list object, so changes made there land in this
        // same list.
        context.feedCards = mContext.feedCards;
        SceneManager.ChangeScene("LimitBreakSelectFeedScene", context);
    }

    public void OnTapMaxLevelOK()
    {
        SoundManager.Play(SoundID.SE_0002);
        if (MaxLevelDialog != null) MaxLevelDialog.SetActive(false);
    }
}
