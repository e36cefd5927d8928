/*
 * Runs the card growth screen, where the player holds the meter to spend pooled card experience on
 * one card's levels. Init reads the card's experience table, works out how many levels and what
 * fraction of the next bar the pool can pay for, and hands those limits to the meter. Each full
 * bar while the meter is held calls LevelUp, which adds that level's cost to useCardExp. When the
 * player lets go or the card reaches its maximum level, LevelUpComplete snapshots the stats, sends
 * the target level and the spent exp to the server, applies the response, opens the matching
 * dialog and re-initializes for another round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniLinq;

using Data;
using Data.Gen;
using Data.Player;
using WebAPI.Gen;

public class CharacterGrowSceneContext
    : CharacterSceneContextBase
{
    public CharacterGrowSceneContext(CharacterSceneContextBase prev)
    {
        InheritAssetsFrom(prev);
    }

    public Card card
    {
        get;
        set;
    }

    /// <summary>
    /// Requests the card's grow image so that SetCardImage can fetch it from the context; card must
    /// be set before this is read.
    /// </summary>
    protected override string[] RequireAssets
    {
        get
        {
            return new string[] { card.GetInfo().GetGrowImagePath() };
        }
    }
}

public class CharacterGrowScene : MonoBehaviour, IScene<CharacterGrowSceneContext>
{
    [SerializeField] CharacterGrowLevelUpDialog levelupDialog;
    [SerializeField] CharacterGrowMaxLevelDialog maxLevelDialog;
    [SerializeField] CharacterGrowMeterButton meterButton;

    [SerializeField] UILabel cardLevel;
    [SerializeField] UILabel cardText;
    [SerializeField] UILabel cardName;
    [SerializeField] UILabel cardNextExp;
    [SerializeField] UILabel cardExp;
    [SerializeField] UILabel cardType;
    [SerializeField] UISprite cardRarity;
    [SerializeField] UITexture Image;
    [SerializeField] Animation levelupAnimation;

    /// <summary>
    /// Set by UpdateLimitValue: the number of whole levels the pool can buy, and the fill fraction
    /// of the bar after them.
    /// </summary>
    int limitLevelCount;
    float limitExpPosition;

    /// <summary>
    /// Exp committed by the bars completed this round; it is sent to the server as the amount to
    /// spend.
    /// </summary>
    int useCardExp;
    int nextMeterCount;

    int nextLevelExp;
    IEnumerable<MstCardExpPattern> cardExpList;

    MstCardInfo cardInfo;

    bool isComplete;

    GameObject IScene.gameObject { get { return base.gameObject; } }

    CharacterGrowSceneContext mContext;

    public CharacterGrowSceneContext Context {
        get {
            return mContext;
        }
    }

    public void SetContext(CharacterGrowSceneContext context)
    {
        mContext = context;
    }

    public IEnumerator Init()
    {
        Debug.Log(string.Empty + mContext.card.GetInfo().mci_name);

        // カード情報
        cardInfo = mContext.card.GetInfo();

        // カード経験値案分リスト取得
        cardExpList = MasterData.All<MstCardExpPattern>(cardInfo.mci_exppattern_id.ToString())
            .OrderBy(v => v.mcep_level);

        InitValues();

        meterButton.OnComplete += OnCompleteExp;
        meterButton.OnUpdate += OnUpdateExp;

        SetCardImage();

        levelupAnimation.Stop();

        CommonUI.BackButton.AddCallback(OnTapBack, true);

        yield break;
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    public IEnumerator Dispose()
    {
        mContext.Dispose();
        yield break;
    }

	public void OnTapBack() {
		SoundManager.Play (SoundID.SE_0003);
		GoBack ();
	}

    public void GoBack()
    {
        isComplete = true;
        SceneManager.ChangeScene<CharacterGrowSelectSceneContext>("CharacterGrowSelectScene", new CharacterGrowSelectSceneContext(mContext));
    }

    /// <summary>
    /// Runs at startup and again after each server round trip, once card.Level and card.Exp have
    /// changed. The counters are reset first because UpdateNextLevelExp reads nextMeterCount, and
    /// the limits are computed before InitComponents passes them to the meter.
    /// </summary>
    void InitValues()
    {
        useCardExp = 0;
        nextMeterCount = 0;
        isComplete = false;

        UpdateNextLevelExp();
        UpdateLimitValue();
        InitComponents();
    }

    void InitComponents()
    {
        UpdateCardLevel();
        cardExp.text = string.Empty + PlayerData.Status.CardExp;
        cardNextExp.text = string.Empty + nextLevelExp;
        cardText.text = cardInfo.mci_alias;
        cardName.text = cardInfo.mci_name;
        cardType.text = GetRaceString((int)cardInfo.mci_race);
        SetRaritySprite(cardRarity, (int)cardInfo.mci_rarity, cardInfo);

        meterButton.SetLimit(limitLevelCount, limitExpPosition);
    }

    void OnCompleteExp(object sender, CharacterGrowMeterButton.GrowMeterEventArgs args)
    {
        Debug.Log("OnCompleteExp() count : " + args.count + " / " + limitLevelCount);

        // A count of 0 means the player let go before filling any bar, so nothing is sent.
        if (args.count == 0)
        {
            return;
        }

        LevelUpComplete();
    }

    void OnUpdateExp(object sender, CharacterGrowMeterButton.GrowMeterEventArgs args)
    {
        // The count changes once per full bar while the meter is held, so LevelUp runs once per
        // bar.
        if (args.isPressDown && args.count != nextMeterCount)
        {
            nextMeterCount = args.count;
            LevelUp();
        }

        UpdateCardExp(args.meterValue);
    }

    void LevelUp()
    {
        // Must come before UpdateNextLevelExp, which replaces nextLevelExp with the next level's
        // cost. Example: a card at level 3 with 250 exp, and a table with 300 for level 4 and 450
        // for level 5. The first bar adds 50, and the cost then becomes 150.
        useCardExp += nextLevelExp;
        UpdateNextLevelExp();

        UpdateCardLevel();

        levelupAnimation.Stop();
        levelupAnimation.Play();

        // At the maximum level this stops the meter and sends the request at once instead of
        // waiting for release.
        if (mContext.card.Level + nextMeterCount >= mContext.card.MaxLevel)
        {
            meterButton.Init();
            LevelUpComplete();
        }
    }

    void LevelUpComplete()
    {
        if (isComplete) { return; }
        isComplete = true;

        // Stats are captured before the request because the response overwrites the card's values.
        SetCurrentParams();
        StartCoroutine(CardGrowth());
    }

    void UpdateCardLevel()
    {
        int level = mContext.card.Level + nextMeterCount;
        cardLevel.text = string.Empty + level + "/" + mContext.card.MaxLevel;
    }

    void UpdateCardExp(float meterValue)
    {
        // Shows the pool left after committed bars minus the exp the partial bar stands for,
        // floored at 0, plus the exp still missing for the next level. With a pool of 1000,
        // useCardExp 50, nextLevelExp 150 and a fill of 0.4, this gives 950 − 60 = 890 and 150 −
        // 60 = 90.
        int current = PlayerData.Status.CardExp - useCardExp;
        float cardExp_ = nextLevelExp * meterValue;

        int val1 = Mathf.RoundToInt(current - cardExp_);
        int val2 = Mathf.RoundToInt(nextLevelExp - cardExp_);

        if (val1 < 0)
        {
            val1 = 0;
        }

        cardExp.text = string.Empty + val1;
        cardNextExp.text = string.Empty + val2;
    }

    void UpdateLimitValue()
    {
        // カード経験値案分リストを基に、カード所持経験値でレベル幾つまで上げれるか
        int prevExp = 0;
        int exp = 0;
        // Pool plus the card's own exp, which can be compared with the table's cumulative mcep_exp
        // values.
        int cardExp = PlayerData.Status.CardExp + mContext.card.Exp;

        limitLevelCount = 0;
        limitExpPosition = 0f;

        foreach (MstCardExpPattern p in cardExpList)
        {
            // prevExp follows the previous table entry even for skipped levels, so it holds the
            // current level's threshold once the loop reaches the next level.
            prevExp = exp;
            exp = (int)p.mcep_exp;

            if (p.mcep_level <= mContext.card.Level)
            {
                continue;
            }

            if (exp > cardExp)
            {
                if (limitLevelCount == 0)
                {
                    // When not even one level is affordable, the bar is measured from the card's
                    // own exp rather than from its level threshold.
                    prevExp = mContext.card.Exp;
                }

                // Fraction of the next bar that the leftover pays for. Example: a level-3 card
                // with 250 exp and a pool of 100 gives 350. Level 4 at 300 is affordable (count
                // 1), but level 5 at 450 is not, so the result is 1 − 100/150 ≈ 0.33.
                limitExpPosition = 1f - (float)(exp - cardExp) / (float)(exp - prevExp);
                break;
            }
            else
            {
                limitLevelCount = (int)p.mcep_level - mContext.card.Level;

                if (exp == cardExp)
                {
                    limitExpPosition = 0f;
                    break;
                }
                else if (p.mcep_level >= mContext.card.MaxLevel)
                {
                    // Stops at the maximum level, so the count never passes it even when exp is
                    // left over.
                    break;
                }
            }
        }

        Debug.Log("limitLevelCount : " + limitLevelCount + ", limitExpPosition : " + limitExpPosition);
    }

    void UpdateNextLevelExp()
    {
        int level = mContext.card.Level + nextMeterCount;

        if(level == mContext.card.MaxLevel)
        {
            nextLevelExp = 0;
            return;
        }

        var exps = cardExpList.Where(v => v.mcep_level == level || v.mcep_level == level + 1).OrderBy(v => v.mcep_level);
        // The first bar is measured from the card's actual exp; later bars span the full gap
        // between level thresholds.
        int currentExp = nextMeterCount != 0 ? (int)exps.First().mcep_exp : mContext.card.Exp;

        nextLevelExp = (int)exps.Last().mcep_exp - currentExp;

        Debug.Log("nextLevel : " + (level + 1) + ", nextLevelExp : " + nextLevelExp + ", mcep_exp : " + (int)exps.Last().mcep_exp + ", currentExp : " + currentExp);
    }

    void SetGrowResult()
    {
		SoundManager.Play (SoundID.SE_0010);
		SoundManager.Play (SystemVoiceID.v_006_007_004);

        SetNewParams();

        // card now holds the server's values, so the dialog is chosen from the new level.
        if (mContext.card.Level >= mContext.card.MaxLevel)
        {
            maxLevelDialog.Open(this);
        }
        else
        {
            levelupDialog.Open();
        }
    }

    /// <summary>
    /// Both dialogs receive the values because which one opens is known only after the response.
    /// </summary>
    void SetCurrentParams()
    {
        levelupDialog.SetCurrent(mContext.card.Level,
                                 (int)mContext.card.GetHitpoint(),
                                 (int)mContext.card.GetAttack(),
                                 (int)mContext.card.GetDefense(),
                                 (int)mContext.card.GetRecover(),
                                 (int)mContext.card.GetUnison());

        maxLevelDialog.SetCurrent(mContext.card.Level,
                                 (int)mContext.card.GetHitpoint(),
                                 (int)mContext.card.GetAttack(),
                                 (int)mContext.card.GetDefense(),
                                 (int)mContext.card.GetRecover(),
                                 (int)mContext.card.GetUnison());
    }

    void SetNewParams()
    {
        levelupDialog.SetNew(mContext.card.Level,
                             (int)mContext.card.GetHitpoint(),
                             (int)mContext.card.GetAttack(),
                             (int)mContext.card.GetDefense(),
                             (int)mContext.card.GetRecover(),
                             (int)mContext.card.GetUnison());

        maxLevelDialog.SetNew(mContext.card.Level,
                             (int)mContext.card.GetHitpoint(),
                             (int)mContext.card.GetAttack(),
                             (int)mContext.card.GetDefense(),
                             (int)mContext.card.GetRecover(),
                             (int)mContext.card.GetUnison());
    }

    static string GetRaceString(int race)
    {
        string r = string.Empty;
        if (race == 1) { r = "吸血鬼"; }
        if (race == 2) { r = "ヨハネ"; }
        if (race == 3) { r = "人間"; }
        if (race == 4) { r = "鬼"; }

        return r;
    }

    static void SetRaritySprite(UISprite sprite, int rarity, MstCardInfo cardInfo)
    {
        // Card type 2 adds an extra prefix, and a rarity outside 1 to 4 adds no suffix.
        string name = "rarity_";

        // 霊装
        if (cardInfo.mci_card_type_id == 2)
        {
            name += "boueikouken_";
        }
        if (rarity == 1) { name += "n"; }
        if (rarity == 2) { name += "r"; }
        if (rarity == 3) { name += "sr"; }
        if (rarity == 4) { name += "ssr"; }
        sprite.spriteName = name;

        sprite.MakePixelPerfect();
    }

    void SetCardImage()
    {
        string name = mContext.card.GetInfo().GetGrowImagePath();
        Image.mainTexture = (Texture)mContext.Get(name);
    }

    IEnumerator CardGrowth()
    {
        yield return StartCoroutine(SendCardGrowth());
        // Runs after SendCardGrowth ends, whether it succeeded or stopped on an error, so the
        // limits are recomputed from whatever the player data now holds.
        InitValues();
    }

    IEnumerator SendCardGrowth()
    {
        // The indicator is disposed when the block exits, including through yield break on an
        // error.
        using (CommonUI.ShowLoadingIndicator())
        {
            int cardLevel = mContext.card.Level + nextMeterCount;
            // Sends the target level (current level plus counted bars) and the exp spent to reach
            // it.
            var cardGrowth = new WebAPI.Gen.CardGrowth(mContext.card.Id, cardLevel, useCardExp);
            cardGrowth.Call();

            while (!cardGrowth.isDone)
            {
                yield return null;
            }

            if (cardGrowth.error != null)
            {
                Debug.Log("[ERROR]" + cardGrowth.error);
                SceneManager.ErrorHandler(cardGrowth.error);
                yield break;
            }

            WebAPI.Gen.CardGrowth.CardGrowthResponse response = cardGrowth.result;

            Debug.Log("total_card_exp : " + response.total_card_exp);

            UpdateCardGrowthResult(response);
            SetGrowResult();
        }
    }

    void UpdateCardGrowthResult(WebAPI.Gen.CardGrowth.CardGrowthResponse response)
    {
        foreach (var pair in response.result_card_data)
        {
            // Response keys are card ids as strings, matched against the PlayerData cards by
            // parsed id.
            var card = PlayerData.Card.Values.Where(x => x.Id == int.Parse(pair.Key)).First();
            card.CardId = pair.Value.mt_card_id.ToString();
            card.Exp = pair.Value.exp;
            card.Level = pair.Value.level;
            card.MaxLevel = pair.Value.max_level;
            card.SkillLevel= pair.Value.special_skill_level;
            card.Protected = pair.Value.protect_flag == 0 ? false : true;
        }

        // Replaces the pool with the server's total so that the next round's limits use it.
        PlayerData.Status.CardExp = response.total_card_exp;
    }
}
