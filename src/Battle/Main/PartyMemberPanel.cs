/*
 * Animates one party card's experience gain on the battle report. SetInfo must run first: it
 * caches the card's experience-pattern rows, the card before and after battle, the gained amount
 * and the level cap, then draws the panel at the pre-battle level. StartAnimation subscribes a
 * per-frame UniRx loop that moves experience from the gain into the gauge and raises the level at
 * each threshold. The loop runs until the gain is used up, or until IsSkip makes it jump to the
 * final state; IsDone reports completion and StopAnimation disposes the loop.
 */
namespace Battle.Main
{
    using System.Collections.Generic;
    using UnityEngine;

    using Player = Data.Player;
    using Gen = Data.Gen;
    using UniLinq;
    using UniRx;

    /// <summary>
    /// バトルレポートのカードひとり分の成長経過表示端
    /// </summary>
    public class PartyMemberPanel : MonoBehaviour
    {
        [SerializeField]
        public CharacterCardIcon CharIcon;

        [SerializeField]
        public UILabel LevelLabel;

        [SerializeField]
        public UILabel LevelCaption;

        [SerializeField]
        public Gauge ExpGauge;

        [SerializeField]
        public Animation LevelUpMark;


        /// <summary>
        /// Set once the gauge reaches its final state, whether by finishing the gain, by a skip or
        /// by hitting mMaxLevel; SetInfo clears it.
        /// </summary>
        protected bool mIsDone;
        protected Player.Card mPrevCard;
        protected Player.Card mCard;
        protected int mGainExp;
        protected int mMaxLevel;
        protected Gen.MstCardInfo mCardInfoMaster;
        protected Gen.MstCardStatus mCardStatusMaster;
        /// <summary>
        /// Rows of this card's pattern only; each gives mcep_exp, the total experience at which
        /// level mcep_level starts, on the same scale as the card's Exp.
        /// </summary>
        protected Gen.MstCardExpPattern[] mExpPatternMaster;
        protected IEnumerable<Gen.MstCardExpPattern> mCardExpPatternMaster;
        protected bool mIsSkip;

        /// <summary>
        /// Owns the per-frame subscription made in StartAnimation, so StopAnimation can tear it
        /// down.
        /// </summary>
        protected CompositeDisposable mEventResources = new CompositeDisposable();

        public bool IsDone { get { return mIsDone; } }

        /// <summary>
        /// The running loop reads this on its next frame, jumps to the final level and experience,
        /// and clears the flag.
        /// </summary>
        public bool IsSkip { set { mIsSkip = value; } }

        public void SetInfo(int id, int exp, Player.Card card, Player.Card prevCard)
        {
            // id indexes the battle scene's player status list; only its FaceIcon texture is used
            // here.
            var playerStatus = BattleMainScene.Instance.PlayerStatusList[id];

            //mcard_idから引いた元カードの基本情報
            var cardInfoMaster = mCardInfoMaster = card.GetInfo();
            var patternId = cardInfoMaster.mci_exppattern_id;

            //mcs_idから引いた情報
            mCardStatusMaster = card.GetMaster();

            mCardExpPatternMaster = MasterData.All<Gen.MstCardExpPattern>();
            //パターン的な要素を抜き取る
            mExpPatternMaster = mCardExpPatternMaster.Where((p) => p.mcep_id == patternId).ToArray();

            // The gain is the difference of the two totals, e.g. 1500 after and 1200 before leaves
            // 300 to animate.
            mGainExp = card.Exp - prevCard.Exp;

            mCard = card;
            mPrevCard = prevCard;

            // The cap, mCard and the pattern rows must all be set before UpdatePanelInfos below
            // reads them.
            mMaxLevel = prevCard.MaxLevel;

            SetDepth();
            CharIcon.SetCard(cardInfoMaster, playerStatus.FaceIcon);

            UpdatePanelInfos(prevCard.Level, prevCard.Exp);

            mIsDone = false;
        }

        public void StartAnimation()
        {
            Player.Card prevCard = mPrevCard;
            Player.Card curCard = mCard;
            var gainExp = mGainExp;

            var exp = prevCard.Exp;
            var level = prevCard.Level;
            var curMaxExp = GetCardPatternExp(level);
            var nextMaxExp = GetLextLevelMaxExp(level, curMaxExp);
            // Each frame's step is the current level's span times this frame's deltaTime, so one
            // level fills in about a second: a 600-point span at 1/60 s gives 10 per frame; values
            // that round to zero become 1.
            var addValue = (int)System.Math.Round((nextMaxExp - curMaxExp) * Time.deltaTime);
            if (0 >= addValue)
            {
                addValue = 1;
            }

            // Runs every frame until StopAnimation disposes it; level, exp, gainExp, addValue and
            // both thresholds are captured locals carried across frames.
            Observable.EveryUpdate()
            .Subscribe(_ =>
            {
                if (mIsSkip)
                {
                    // The level-up mark plays only if the animated level has not yet reached the
                    // final one.
                    if (level != curCard.Level)
                    {
                        LevelUpMark.Stop();
                        LevelUpMark.Play();
                    }
                    UpdatePanelInfos(curCard.Level, curCard.Exp);
                    gainExp = 0;
                    mIsDone = true;

                    StopAnimation();
                    mIsSkip = false;
                }
                else
                {
                    if (gainExp > 0)
                    {
                        // Clamps the last step so no more than the remaining gain is added.
                        if (addValue > gainExp)
                        {
                            addValue = gainExp;
                        }

                        gainExp -= addValue;
                        exp += addValue;
                        SoundManager.Play(SoundID.SE_0053, true, 2);
                        // At a threshold the mark and sound play; then either the next level is
                        // loaded or, at mMaxLevel, the panel is marked done while the loop keeps
                        // drawing.
                        if (exp >= nextMaxExp)
                        {
                            LevelUpMark.Stop();
                            LevelUpMark.Play();
                            SoundManager.Play(SoundID.SE_0054, false, 2);

                            if (level < mMaxLevel)
                            {
                                level++;
                                curMaxExp = GetCardPatternExp(level);
                                nextMaxExp = GetLextLevelMaxExp(level, curMaxExp);
                                // When the new level is the cap there is no next threshold, so the
                                // span runs from 0 to this level's threshold, matching
                                // UpdatePanelInfos.
                                if (nextMaxExp == -1)
                                {
                                    nextMaxExp = curMaxExp;
                                    curMaxExp = 0;
                                }
                                addValue = (int)((nextMaxExp - curMaxExp) * Time.deltaTime);
                                if (0 >= addValue)
                                {
                                    addValue = 1;
                                }
                                // These two lines set exp to exactly the new level's threshold, so
                                // the overshoot is dropped and counting resumes from there with
                                // the remaining gainExp.
                                var gap = exp - curMaxExp;
                                exp -= gap;
                            }
                            else
                            {
                                mIsDone = true;
                            }
                        }

                        UpdatePanelInfos(level, exp);
                    }
                    else
                    {
                        // Once the gain is used up, the panel snaps to curCard's level and
                        // experience, so step rounding cannot leave the gauge off.
                        UpdatePanelInfos(curCard.Level, curCard.Exp);

                        mIsDone = true;

                        StopAnimation();
                    }
                }
            }).AddTo(mEventResources);
        }

        public void StopAnimation()
        {
            mEventResources.Dispose();
        }

        protected int GetCardPatternExp(int level)
        {
            var levelMaster = mExpPatternMaster.Where((p) => p.mcep_level == level).ToArray();
            // Returns the threshold only when exactly one row matches the level; no match, or
            // several, yields uint.MaxValue cast to int.
            return (int)((1 != levelMaster.Length) ? uint.MaxValue : levelMaster[0].mcep_exp);
        }

        protected int GetLextLevelMaxExp(int level, int curMaxExp)
        {
            // -1 means level is already at mMaxLevel, so there is no next threshold.
            return ((level + 1) <= mMaxLevel) ? GetCardPatternExp(level + 1) : -1;
        }

        protected void UpdatePanelInfos(int level, int exp)
        {
            var curMaxExp = GetCardPatternExp(level);
            var nextMaxExp = GetLextLevelMaxExp(level, curMaxExp);

            if (-1 == nextMaxExp)
            {
                nextMaxExp = curMaxExp;
                curMaxExp = 0;
                ExpGauge.SetValue(nextMaxExp - curMaxExp, nextMaxExp - curMaxExp);

                // MAX in red shows only when the card's MaxLevel equals the status master's
                // mcs_limitlevel; otherwise a capped card shows its number in yellow.
                if (mCardStatusMaster.mcs_limitlevel == mCard.MaxLevel)
                {
                    LevelLabel.text = "MAX";
                    LevelCaption.color = Color.red;
                    LevelLabel.color = Color.red;
                }
                else
                {
                    LevelLabel.text = level.ToString();
                    LevelCaption.color = Color.yellow;
                    LevelLabel.color = Color.yellow;
                }
            }
            else
            {
                // The gauge shows progress within the level, e.g. exp 1350 between thresholds 1200
                // and 1800 fills 150 of 600.
                ExpGauge.SetValue(exp - curMaxExp, nextMaxExp - curMaxExp);
                LevelLabel.text = level.ToString();
            }
        }

        protected void SetDepth()
        {
            // In NGUI higher depths draw on top, so background, portrait, frame and rarity stack
            // in that order, with the type parts above them.
            CharIcon.Background.depth = 207;
            CharIcon.Icon.depth = 208;
            CharIcon.Frame.depth = 209;
            CharIcon.Rarity.depth = 210;

            // 細かな重なり調整、ここのアルファベットが階層を表す(F=前、S=横、B=背後)
            CharIcon.Type.depth = 210;
            CharIcon.TypeFront1.depth = 211;
            CharIcon.TypeFront2.depth = 211;
            CharIcon.TypeSide1.depth = 211;
            CharIcon.TypeSide2.depth = 211;
            CharIcon.TypeBehind1.depth = 211;
            CharIcon.TypeBehind2.depth = 211;

            // TypeFrame gets 212, above every type part at 211.
            var typeFrame = CharIcon.gameObject.FindChildRecursively("TypeFrame");
            var typeFrameSprite = typeFrame.GetComponent<UISprite>();
            typeFrameSprite.depth = 207 + 5;
        }
    }
}
