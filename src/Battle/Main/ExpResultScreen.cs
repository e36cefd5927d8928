/*
 * Runs the post-battle experience result screen: an animated player rank and experience gauge,
 * then per-member card experience panels and a card experience counter. Open fills the "before"
 * labels from the pre-battle snapshot and the end-battle response, builds one panel per non-null
 * main-party member, and chains PlayerExpAnimations into CardsExpAnimations. Both coroutines read
 * the shared mIsClicked flag, set by OnClickOkButton, to cut waits short or jump to final values,
 * and clear it after use. The sequence ends only on a last click, which disposes the subscription
 * and sets IsDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static WebAPI.Gen.EndBattle;
using Data.Player;
using Data.Gen;
using UniRx;

namespace Battle.Main
{
    public class ExpResultScreen : PauseScreen
    {
        #region Variables
        [SerializeField] public GameObject LevelUpContentsObject; // Rank.XXの表示 レベルアップ演出と一緒
        [SerializeField] public UILabel PlayerLevel1;
        [SerializeField] public UILabel PlayerLevel2;
        [SerializeField] public UILabel PlayerGainExpLabel;
        [SerializeField] public UILabel PlayerToNextLevelLabel;
        [SerializeField] public Gauge PlayerExpGauge;
        [SerializeField] public UILabel PartyCost1;
        [SerializeField] public UILabel PartyCost2;
        [SerializeField] public UILabel Ap1;
        [SerializeField] public UILabel Ap2;
        [SerializeField] public UILabel CardExp1;
        [SerializeField] public UILabel CardExp2;
        [SerializeField] public GameObject MemberPrefab; // PartyMemberPanel
        [SerializeField] public GameObject PartyListContainer;
        [SerializeField] public Animation FxPlayerLevelUp;
        [SerializeField] public GameObject ExpUpPoint;
        [SerializeField] public UILabel ExpUpPointLabel;
        [SerializeField] public UILabel ToNextLevelCaptionLabel;
        [SerializeField] public UILabel RankLimitLabel;

        /// <summary>
        /// Server result read by both coroutines: gained exp, gained card exp, and the final
        /// total_exp and total_card_exp used as targets when skipping or clamping.
        /// </summary>
        protected WebAPI.Gen.EndBattle.EndBattleResponse.ResultPlayerInfo mPlayerInfo; // EndBattleResponse.result_player_info
        /// <summary>
        /// Pre-battle snapshot; Status supplies the starting level, exp, party cost, AP and card
        /// exp, and Card is looked up by card Id for each panel.
        /// </summary>
        protected BattleMainScene.TmpPlayerData mPrevPlayerData; // 戦闘前のプレイヤー情報
        /// <summary>
        /// Holds the chained animation subscription, which is disposed at the very end of
        /// CardsExpAnimations.
        /// </summary>
        protected CompositeDisposable mEventResources = new CompositeDisposable();
        protected List<PartyMemberPanel> mPanelList = new List<PartyMemberPanel>();
        /// <summary>
        /// Once true, UpdatePlayerInfos writes level, cost and AP to the "2" labels instead of the
        /// "1" labels.
        /// </summary>
        protected bool mIsPlayerLevelUp = false; // プレイヤーのレベルがあがったか
        /// <summary>
        /// Parsed from PLAYER_LIMIT_LEVEL; GetLevel clamps to it, and reaching it means there is no
        /// next level entry.
        /// </summary>
        protected int mMaxLevel = 0; // レベルの最大値
        protected int mTotalCardExp = 0; // 累計獲得カードEXP
        protected bool mIsClicked = false; // true:クリックされた
        #endregion

        #region Initialize
        /// <summary>
        /// Hides the template so that only the clones made in Open are visible.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (null != MemberPrefab)
            {
                MemberPrefab.SetActive(false);
            }
        }

        public void Open(BattleMainScene.TmpPlayerData prevPlayerData, int totalCardExp = 0)
        {
            Open();
            BattleMainScene scene = BattleMainScene.Instance;
            EndBattleResponse response = scene.Context.EndBattleResult;

            // FromCoroutine observables are cold, so neither coroutine starts until the chain is
            // subscribed at the end of Open.
            UniRx.IObservable<Unit> playerExpAnimationCoroutine = Observable.FromCoroutine(PlayerExpAnimations);
            UniRx.IObservable<Unit> cardsExpAnimations = Observable.FromCoroutine(CardsExpAnimations);

            LevelUpContentsObject.SetActive(false);
            mTotalCardExp = totalCardExp;
            var playerInfo = mPlayerInfo = response.result_player_info;
            mPrevPlayerData = prevPlayerData;
            // int.Parse throws if the setting value is not an integer.
            mMaxLevel = int.Parse(MasterData.Get<MstSettingParams>("PLAYER_LIMIT_LEVEL").sp_value);

            var preStatus = prevPlayerData.Status;
            // At max rank the "before" values, gauge and next-level texts are hidden and
            // RankLimitLabel is shown; PlayerExpAnimations then returns at once for the same
            // condition.
            if (preStatus.Level != mMaxLevel)
            {
                // The label's current text is used as the format pattern, with the level filled
                // into {0}.
                PlayerLevel1.text = string.Format(PlayerLevel1.text, preStatus.Level);
                PartyCost1.text = preStatus.PartyCost.ToString();
                Ap1.text = preStatus.MaxAP.ToString();
            }
            else
            {
                PlayerLevel1.enabled = false;
                PartyCost1.enabled = false;
                Ap1.enabled = false;
                PlayerGainExpLabel.enabled = false;
                PlayerToNextLevelLabel.enabled = false;
                ToNextLevelCaptionLabel.enabled = false;

                PlayerExpGauge.gameObject.SetActive(false);
                RankLimitLabel.enabled = true;
            }

            // Null party slots are filtered out, so each panel index counts non-null members
            // rather than slot positions.
            IEnumerable<Card> members = PlayerStatusExtension.GetMainParty(PlayerData.Status).GetMembers().Where(
                m => m != null
            );

            mPanelList.Clear();
            foreach (var entry in members.Select((Data.Player.Card value, int index) => new { index = index, value = value }))
            {
                int index = entry.index;
                Card card = entry.value;

                var instance = NGUITools.AddChild(PartyListContainer, MemberPrefab);
                var panel = instance.GetComponent<PartyMemberPanel>();
                NGUITools.SetChildLayer(instance.transform, LayerMask.NameToLayer("BattlePopup"));
                // Each current member's Id must be present in the pre-battle Card lookup.
                panel.SetInfo(index, playerInfo.card_exp, card, mPrevPlayerData.Card[card.Id]);
                mPanelList.Add(panel);
                instance.name = $"Column_{entry.index}";
                instance.SetActive(true);
            }

            // Lays out the children just added so the panels are arranged in the grid.
            PartyListContainer.GetComponent<UIGrid>().Reposition();

            // CardExp1 starts at the gained card exp and CardExp2 at the pre-battle total;
            // CardsExpAnimations counts one down and the other up.
            CardExp1.text = mPlayerInfo.card_exp.ToString();
            CardExp2.text = mPrevPlayerData.Status.CardExp.ToString();

            var info = scene.Context.StageInfo;
            var leaderSkill = info.LeaderSkill;
            var playerStatusList = scene.PlayerStatusList;
            // For each leader-skill effect whose code is 7 and which affects at least one player
            // status at index i, the multiplier is shown to one decimal, e.g. param 1.5 gives
            // "1.5倍".
            for (int i = 0; i < leaderSkill.Effect.Length; i++)
            {
                if (leaderSkill.Effect[i] != 7) { continue; }

                // Count runs immediately, so the lambda sees the current value of the loop
                // variable i.
                int affectCount = playerStatusList.Where(p => { bool isAffected = true; return p.IsAffectedLeaderSkill[i]== isAffected;}).Count();
                if (0 < affectCount)
                {
                    ExpUpPoint.SetActive(true);
                    ExpUpPointLabel.text = string.Format("{0}倍", leaderSkill.EffectParam[i].ToString("F1"));
                }
            }

            // SelectMany starts the card animations only after the player exp coroutine completes.
            playerExpAnimationCoroutine.SelectMany(_ => cardsExpAnimations)
                .Subscribe().AddTo(mEventResources);
        }

        /// <summary>
        /// Only raises the flag; the running coroutine decides what a click means at its current
        /// stage.
        /// </summary>
        public void OnClickOkButton()
        {
            mIsClicked = true;
        }
        
        /// <summary>
        /// Exp values are cumulative totals and mpl_exp is each level's cumulative threshold, so
        /// the gauge shows exp minus the current threshold out of the gap to the next one. Example:
        /// thresholds 100 and 250 with exp 180 give a gauge of 80/150 and 70 to next.
        /// </summary>
        protected IEnumerator PlayerExpAnimations()
        {
            var preStatus = mPrevPlayerData.Status;
            if (preStatus.Level == mMaxLevel)
            {
                yield break;
            }

            // 現在のプレイヤーステータスを取得
            var curStatus = PlayerData.Status;
            var gainExp = mPlayerInfo.exp;
            bool isUpdateState = false;

            // 変更前、変更後の値を取得して反映させて、ゲージの上昇が終わったらレベルを進める。
            // 最後にゲージの上昇させる。
            int exp = preStatus.Exp;
            int addedExp = 0;
            // Upper bound is one past the final level, so the search covers every level the
            // pre-battle exp could fall in.
            int level = GetLevel(preStatus.Level, curStatus.Level + 1, exp);

            // 変更前の経験値、レベルMasterDataを取得する
            MstPlayerLevel curLevelInfo = MasterData.Get<MstPlayerLevel>(level.ToString());
            // At max level there is no next entry and maxExp falls back to the level's own
            // threshold.
            MstPlayerLevel nextLevelInfo = mMaxLevel != level ? MasterData.Get<MstPlayerLevel>((level + 1).ToString()) : null;
            int maxExp = nextLevelInfo == null ? (int)curLevelInfo.mpl_exp : (int)(nextLevelInfo.mpl_exp - curLevelInfo.mpl_exp);

            UpdatePlayerInfos(level, exp, maxExp, gainExp, curLevelInfo, nextLevelInfo);

            // With nothing gained the static values stay and the card animation follows without
            // any pause.
            if (gainExp <= 0) { yield break; }
            yield return null;

            // One-second pause before counting; a click ends it early and is consumed.
            float timer = Time.time;
            while (Time.time - timer < 1f)
            {
                if (mIsClicked)
                {
                    mIsClicked = false;
                    break;
                }

                yield return null;
            }

            // Per-frame step scales with maxExp so a full bar takes about one second; maxExp 150
            // at deltaTime 0.016 gives 2.4, rounded to 2, with 1 as the minimum.
            int addValue = (int)System.Math.Round(maxExp * UnityEngine.Time.deltaTime);
            if (0 >= addValue) { addValue = 1; }
            // レベルが変更後のものになるまでループ
            while (0 < gainExp && nextLevelInfo != null)
            {
                // 加算する値が獲得値より多かったら強制的に合わせる
                if (gainExp < addValue) { addValue = gainExp; }

                gainExp -= addValue;
                exp += addValue;
                addedExp += addValue;

                SoundManager.Play(SoundID.SE_0053, true, 2);
                // 経験値が変更後のレベルに必要な経験値より大きかったら、超えている分を戻す
                if (exp >= nextLevelInfo.mpl_exp)
                {
                    int surplus = exp - (int)nextLevelInfo.mpl_exp;
                    exp = (int)nextLevelInfo.mpl_exp; //必要経験値から超えている分引く
                    gainExp += surplus;
                    addedExp -= surplus;

                    FxPlayerLevelUp.Stop();
                    FxPlayerLevelUp.Play();
                    SoundManager.Play(SoundID.SE_0054, false, 2);

                    isUpdateState = true;
                    mIsPlayerLevelUp = true; // プレイヤーのレベルがアップしたフラグを立てる
                    LevelUpContentsObject.SetActive(true);
                }

                // レベルアップしていたら1回だけ数値を更新する
                if (isUpdateState)
                {
                    level = GetLevel(preStatus.Level, curStatus.Level + 1, exp);
                    curLevelInfo = MasterData.Get<MstPlayerLevel>(level.ToString());
                    nextLevelInfo = mMaxLevel != level ? MasterData.Get<MstPlayerLevel>((level + 1).ToString()) : null;
                    maxExp = nextLevelInfo == null ? (int)curLevelInfo.mpl_exp : (int)(nextLevelInfo.mpl_exp - curLevelInfo.mpl_exp);
                    isUpdateState = false; // 更新を無効

                    // 最高レベルに到達していたら、表示をmaxにして終了
                    if (nextLevelInfo == null)
                    {
                        UpdatePlayerInfos(level, exp, maxExp, gainExp, curLevelInfo, nextLevelInfo);
                        PlayerToNextLevelLabel.enabled = false;
                        ToNextLevelCaptionLabel.enabled = false;

                        yield return new WaitForSeconds(1f);

                        PlayerLevel1.enabled = false;
                        PartyCost1.enabled = false;
                        Ap1.enabled = false;
                        PlayerGainExpLabel.enabled = false;

                        PlayerExpGauge.gameObject.SetActive(false);
                        RankLimitLabel.enabled = true;
                        LevelUpContentsObject.SetActive(false);
                        yield break;
                    }
                }

                UpdatePlayerInfos(level, exp, maxExp, gainExp, curLevelInfo, nextLevelInfo);
                // Recomputed each frame because maxExp changes with level and deltaTime varies.
                addValue = (int)System.Math.Round(maxExp * UnityEngine.Time.deltaTime);
                if (0 >= addValue) { addValue = 1; }

                // A click jumps straight to the server's final level and total_exp with zero gain
                // remaining; the level-up effect plays only if the animated level had not yet
                // reached the final level.
                if (mIsClicked)
                {
                    if (level != curStatus.Level) // レベルアップ演出を行っていなければ
                    {
                        FxPlayerLevelUp.Stop();
                        FxPlayerLevelUp.Play();
                        mIsPlayerLevelUp = true; // プレイヤーのレベルがアップしたフラグを立てる
                        LevelUpContentsObject.SetActive(true);
                    }
                    level = curStatus.Level;
                    curLevelInfo = MasterData.Get<MstPlayerLevel>(level.ToString());
                    nextLevelInfo = mMaxLevel != level ? MasterData.Get<MstPlayerLevel>((level + 1).ToString()) : null;
                    maxExp = nextLevelInfo == null ? (int)curLevelInfo.mpl_exp : (int)(nextLevelInfo.mpl_exp - curLevelInfo.mpl_exp);
                    exp = mPlayerInfo.total_exp;

                    UpdatePlayerInfos(level, exp, maxExp, 0, curLevelInfo, nextLevelInfo);
                    if (nextLevelInfo == null)
                    {
                        PlayerToNextLevelLabel.enabled = false;
                        ToNextLevelCaptionLabel.enabled = false;

                        yield return new WaitForSeconds(1f);

                        PlayerLevel1.enabled = false;
                        PartyCost1.enabled = false;
                        Ap1.enabled = false;
                        PlayerGainExpLabel.enabled = false;

                        PlayerExpGauge.gameObject.SetActive(false);
                        RankLimitLabel.enabled = true;
                        LevelUpContentsObject.SetActive(false);
                    }
                    // The click flag is left set here, so the pause below ends at once and then
                    // clears it.
                    break;
                }

                yield return null;
            }

            // Closing pause, skippable; clearing the flag afterwards lets the card stage start
            // without a pending click.
            timer = Time.time;
            while (Time.time - timer < 1f)
            {
                if (mIsClicked)
                {
                    break;
                }

                yield return null;
            }
            mIsClicked = false;
        }

        /// <summary>
        /// Refreshes the gauge and rank labels for one frame. At max rank the gauge gets raw exp
        /// against the threshold and the next-level and gain texts show "0". After a level-up, the
        /// "2" cost and AP labels turn yellow when they differ from the pre-battle values.
        /// </summary>
        protected void UpdatePlayerInfos(int level, int exp, int maxExp, int gainExp, MstPlayerLevel curLevelInfo, MstPlayerLevel nextLevelInfo)
        {
            long guageExp = nextLevelInfo == null ? exp : exp - curLevelInfo.mpl_exp;
            PlayerExpGauge.SetValue(guageExp, maxExp);

            UILabel targetPlayerLevel = false == mIsPlayerLevelUp ? PlayerLevel1 : PlayerLevel2;
            UILabel targetPartyCost = false == mIsPlayerLevelUp ? PartyCost1 : PartyCost2;
            UILabel targetAp = false == mIsPlayerLevelUp ? Ap1 : Ap2;

            targetPlayerLevel.text = string.Format("Rank.{0}", level);
            targetPartyCost.text = curLevelInfo.mpl_cost.ToString();
            targetAp.text = curLevelInfo.mpl_ap.ToString();
            PlayerToNextLevelLabel.text = nextLevelInfo == null ? "0" : (maxExp - guageExp).ToString();
            PlayerGainExpLabel.text = nextLevelInfo == null ? "0" : string.Format("+{0}", gainExp);
            if (mIsPlayerLevelUp)
            {
                Color increaseColor = new Color(1f, 1f, 0f); // イエロー
                var prevStatus = mPrevPlayerData.Status;
                if (prevStatus.PartyCost != curLevelInfo.mpl_cost)
                {
                    PartyCost2.color = increaseColor;
                }
                if (prevStatus.MaxAP != curLevelInfo.mpl_ap)
                {
                    Ap2.color = increaseColor;
                }
            }
        }

        /// <summary>
        /// Scans down from to to from and returns the first level whose cumulative threshold is at
        /// most exp, falling back to from, then clamps to mMaxLevel. Example: from 10, to 12, exp
        /// 300, thresholds 11:250 and 12:400 give 11.
        /// </summary>
        protected int GetLevel(int from, int to, int exp)
        {
            int level = from;
            for(int i = to; from <= i; i--)
            {
                var curLevelInfo = MasterData.Get<MstPlayerLevel>(i.ToString());
                if (curLevelInfo.mpl_exp <= exp)
                {
                    level = i;
                    break;
                }
            }
            return mMaxLevel >= level ? level : mMaxLevel;
        }

        /// <summary>
        /// Starts every panel, waits until all report IsDone, then counts the gained card exp into
        /// the total and waits for a final click before finishing the screen.
        /// </summary>
        protected IEnumerator CardsExpAnimations()
        {
            foreach (var panel in mPanelList)
            {
                panel.StartAnimation();
            }

            // One frame passes after starting the panels before their IsDone flags are checked.
            yield return null;
            while (!mPanelList.All(p => p.IsDone))
            {
                // The flag is not cleared here, so every panel keeps being told to skip each frame
                // until all are done.
                if (mIsClicked)
                {
                    foreach(var panel in mPanelList)
                    {
                        panel.IsSkip = true;
                    }
                }
                yield return null;
            }

            var timer = Time.time;
            while (Time.time - timer < 1f)
            {
                if (mIsClicked)
                {
                    break;
                }

                yield return null;
            }
            mIsClicked = false;

            foreach (var panel in mPanelList)
            {
                panel.StopAnimation();
            }

            int cardExp = mPlayerInfo.card_exp;
            int preCardExp = mPrevPlayerData.Status.CardExp;
            // Step is a third of the gain per second, so the count takes about three seconds; 900
            // exp at deltaTime 0.02 gives 6 per frame.
            int addValue = (int)(cardExp * (Time.deltaTime / 3f));
            if (0 >= addValue) { addValue = 1; }

            while (cardExp > 0)
            {
                cardExp -= addValue;
                preCardExp += addValue;

                if (cardExp < 0) { cardExp = 0; }
                // Clamps the rising total so rounding never pushes it past the server total.
                if (mPlayerInfo.total_card_exp < preCardExp) { preCardExp = mPlayerInfo.total_card_exp; }

                CardExp1.text = cardExp.ToString();
                CardExp2.text = preCardExp.ToString();
                // When clicked the loop does not yield, so the count finishes within the same
                // frame.
                if (!mIsClicked)
                {
                    SoundManager.Play(SoundID.SE_0053, true, 2);
                    yield return null;
                }
            }

            timer = Time.time;
            while (Time.time - timer < 1f)
            {
                if (mIsClicked)
                {
                    break;
                }

                yield return null;
            }
            mIsClicked = false;

            // The screen stays open until a fresh click after the counter has finished.
            while (!mIsClicked) {
                yield return null;
            }

            mIsClicked = false;
            mEventResources.Dispose();
            IsDone = true;
        }
        #endregion
    }
}
