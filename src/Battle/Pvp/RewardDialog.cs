/*
 * Shows the points won or lost in a PvP battle and the resulting grade progress, counting each
 * value up in turn. Setup resets the labels, colors them for a loss, fills the grade panel with
 * the pre-battle grade and starts Animation. Animation runs one count-up per value through
 * ViewPoint. ViewPoint returns a subscription that the coroutine stores in mStream and polls until
 * a tick nulls it. Animation then advances the grade bar one point per tick, calling SetGrade and
 * UpdateGradePoint as grades change. A tap through OnTapScreen jumps each remaining count-up to
 * its final value, and a later tap after the last step calls Close.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Data;
using WebAPI.Gen;

namespace Battle.Pvp
{
    public class RewardDialog : MonoBehaviour
    {
        [SerializeField]
        protected UILabel CostTicket;

        [SerializeField]
        protected UILabel VictoryPoint;

        [SerializeField]
        protected UILabel CrushingBonus;

        [SerializeField]
        protected UILabel LeagueBonus;

        [SerializeField]
        protected UILabel TroopsBonus;
        
        [SerializeField]
        protected UILabel ClassBonus;

        [SerializeField]
        protected UILabel TotalPoint;

        [SerializeField]
        protected UILabel GainClassExpLabel;

        [SerializeField]
        protected UILabel ToNextClassLabel;

        [SerializeField]
        protected UILabel ClassNameLabel;

        [SerializeField]
        protected UISprite ClassIconSprite;

        [SerializeField]
        public Animation FxLevelUp;

        [SerializeField]
        public Animation FxLevelDown;

        [SerializeField]
        public UILabel NotGetGradePointLabel;

        /// <summary>
        /// Text color given to every point label on a loss.
        /// </summary>
        protected readonly Color redColor = new Color(1, 0, 0);

        /// <summary>
        /// Paired sign labels: on a loss, Setup shows each minus label and hides its plus label;
        /// otherwise the scene's settings stay as they are.
        /// </summary>
        [SerializeField]
        protected UILabel PlusLabel1;

        [SerializeField]
        protected UILabel MinusLabel1;

        [SerializeField]
        protected UILabel PlusLabel2;

        [SerializeField]
        protected UILabel MinusLabel2;

        [SerializeField]
        protected UILabel PlusLabel3;

        [SerializeField]
        protected UILabel MinusLabel3;

        /// <summary>
        /// Its scene text serves as the format string for the campaign bonus.
        /// </summary>
        [SerializeField]
        protected UILabel CampaignBonusLabel;

        #region Variable
        /// <summary>
        /// Called by Close; cleared in OnDestroy so destroying the dialog does not invoke it.
        /// </summary>
        protected Action mOnCloseCallback;

        /// <summary>
        /// Subscription of the running count-up. Its own ticks dispose and null it when done, and
        /// the coroutine's wait loops poll it for null, so anything that disposes it must null it
        /// too.
        /// </summary>
        protected IDisposable mStream;

        /// <summary>
        /// Set by OnTapScreen and left set through the rest of Animation, so one tap skips every
        /// remaining count-up. It is cleared only before the final wait.
        /// </summary>
        protected bool mIsClicked;

        public bool IsCompleted { get; set; }
        #endregion

        #region MonoBehaviour functions
        /// <summary>
        /// Nulls the callback so that the Close run here only disposes a live subscription.
        /// </summary>
        protected void OnDestroy()
        {
            mOnCloseCallback = null;
            Close();
        }
        #endregion

        #region Interface
        /// <summary>
        /// Resets every point label to 0, marks a loss (vod 0) with minus signs and red text, and
        /// shows the pre-battle grade before the animation starts.
        /// </summary>
        public void Setup(EndPvpBattle.EndPvpBattleResponse response, Action onClose = null)
        {
            IsCompleted = false;

            // The cost shown is the constant from Const, not a value from the response.
            CostTicket.text = Const.PVP_USE_AP.ToString();

            VictoryPoint.text = "0";
            CrushingBonus.text = "0";
            LeagueBonus.text = "0";
            TroopsBonus.text = "0";
            ClassBonus.text = "0";
            TotalPoint.text = "0 pt";

            if (response.vod == 0)
            {   
                PlusLabel1.enabled = false;
                MinusLabel1.enabled = true;
                PlusLabel2.enabled = false;
                MinusLabel2.enabled = true;
                PlusLabel3.enabled = false;
                MinusLabel3.enabled = true;
                // On a loss, the distance to the next grade is hidden.
                ToNextClassLabel.enabled = false;
                VictoryPoint.color = this.redColor;
                CrushingBonus.color = this.redColor;
                LeagueBonus.color = this.redColor;
                TroopsBonus.color = this.redColor;
                ClassBonus.color = this.redColor;
                TotalPoint.color = this.redColor;
            }

            // The label's current text is the format string, so it must contain {0}; after one
            // call the placeholder has been replaced.
            if (response.point_result.campaign_bonus != 0)
            {
                CampaignBonusLabel.enabled = true;
                CampaignBonusLabel.text = string.Format(CampaignBonusLabel.text, response.point_result.campaign_bonus);
            }

            // The grade panel starts at the pre-battle grade with 0 points gained.
            UpdateGradePoint(response, (int)response.grade_result.pre_grade_id, (int)0, this.GetNeedPoint(response));

            this.SetGrade((int)response.grade_result.pre_grade_id);

            // The coroutine always yields at least once before it reaches Close, so the callback
            // stored next is in place by then.
            this.StartCoroutine(this.Animation(response));

            mOnCloseCallback = onClose;
        }
        #endregion

        /// スコア表示のアニメーション
        protected IEnumerator Animation(EndPvpBattle.EndPvpBattleResponse response)
        {
            // The values are shown in this order, each after a 0.5 s pause: base points, crushing
            // bonus, league bonus, troops bonus, class bonus and total. Then comes the grade bar.
            // Each value either counts up through ViewPoint or, once tapped, is written at its
            // final value with one sound.
            BattlePvpScene main = BattlePvpScene.Instance;
            PvpController controller = main.Controller;
            int playerDefeatingCount = controller.PlayerParty.DefeatingCount;
            int opponentDefeatingCount = controller.OpponentParty.DefeatingCount;

            float startTime = Time.time;
            while (Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }

            // Base points and the total are shown as magnitudes; the sign comes from the plus and
            // minus labels that Setup chose.
            int basePoint = Math.Abs(response.point_result.base_point);

            if (!mIsClicked)
            {
                // Counts by 1 every 0.03 s tick; the loop after it ends when the final tick nulls
                // mStream.
                this.mStream = this.ViewPoint(0.03f, basePoint, this.VictoryPoint, 1, string.Empty);
                while (this.mStream != null) { yield return null; }
            }

            /// クリックされた場合はbasePoint表示させる
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0053, true, 1);
                this.VictoryPoint.text = basePoint.ToString();
            }

            startTime = Time.time;
            if (!mIsClicked)
            {
                while (Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }
            }

            // The crushing bonus is the gap between the two defeat counts, plus 10 more when the
            // player defeated 10. Example: 10 against 3 gives 7 + 10 = 17; 4 against 6 gives 2.
            int crushBonus = Mathf.Abs(playerDefeatingCount - opponentDefeatingCount);
            if (playerDefeatingCount == 10) 
            {
                crushBonus += playerDefeatingCount;
            }

            if (!mIsClicked)
            {
                this.mStream = this.ViewPoint(0.03f, crushBonus, this.CrushingBonus, 1, string.Empty);
                while (this.mStream != null) { yield return null; }
            }

            /// クリックされた場合bonus表示させる
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0053, true, 1);
                this.CrushingBonus.text = crushBonus.ToString();
            }

            startTime = Time.time;
            if (!mIsClicked)
            {
                while (Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }
            }

            if (!mIsClicked)
            {
                // Fractional bonuses count in steps of 0.1 and show one decimal place.
                this.mStream = this.ViewPoint(0.03f, response.point_result.league_bonus, this.LeagueBonus, 0.1f);
                while (this.mStream != null) { yield return null; }
            }

            /// クリックされた場合はbonus表示させる
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0053, true, 1);
                this.LeagueBonus.text = response.point_result.league_bonus.ToString("N1");
            }

            startTime = Time.time;
            if (!mIsClicked)
            {
                while (Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }
            }

            // The response's rank_bonus fills the troops bonus label.
            float partyLvBonus = response.point_result.rank_bonus;
            if (!mIsClicked)
            {
                this.mStream = this.ViewPoint(0.03f, partyLvBonus, this.TroopsBonus, 0.1f);
                while (this.mStream != null) { yield return null; }
            }

            /// クリックされた場合はbonus表示させる
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0053, true, 1);
                this.TroopsBonus.text = partyLvBonus.ToString("N1");
            }

            startTime = Time.time;
            // Unlike the other pauses this one has no outer check, but its condition already ends
            // it at once after a tap.
            while (Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }

            if (!mIsClicked)
            {
                this.mStream = this.ViewPoint(0.03f, response.point_result.grade_bonus, this.ClassBonus, 0.1f);
                while (this.mStream != null) { yield return null; }
            }

            /// クリックされた場合はbonus表示させる
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0053, true, 1);
                this.ClassBonus.text = response.point_result.grade_bonus.ToString("N1");
            }

            startTime = Time.time;
            if (!mIsClicked)
            {
                while (Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }
            }

            if (!mIsClicked)
            {
                this.mStream = this.ViewPoint(0.03f, Math.Abs(response.point_result.change_point), this.TotalPoint, 1, " pt", response.point_result.change_point < 0);
                while (this.mStream != null) { yield return null; }
            }

            /// クリックされた場合は合計ポイント表示させる
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0053, true, 1);
                this.TotalPoint.text = System.Math.Abs(response.point_result.change_point).ToString() + " pt";
            }
            
            var gradeInfo = response.grade_result;
            // int.Parse throws if the setting's value is not an integer.
            int limitGradeId = int.Parse(MasterData.Get<Data.Gen.MstSettingParams>( "PLAYER_LIMIT_GRADE_ID").sp_value);
            // The grade panel now shows the whole change as gained or lost, with the need from
            // before the battle.
            UpdateGradePoint(response, gradeInfo.pre_grade_id, Math.Abs(response.point_result.change_point), this.GetNeedPoint(response));

            startTime = Time.time;
            if (!mIsClicked)
            {
                while(Time.time - startTime < 0.5f && !mIsClicked) { yield return null; }
            }

            // The grade bar runs on any loss, and on a win only when the player was below the
            // limit grade. A win at the limit goes straight to the final wait.
            if (response.vod == 0
                || gradeInfo.pre_grade_id != limitGradeId)
            {
                int preGradePoint = gradeInfo.pre_grade_point;
                int gradeId = gradeInfo.pre_grade_id;
                // True only when the server reports a new grade that differs from the old one.
                bool isChangeRank = (gradeInfo.new_grade_id != 0 && gradeInfo.new_grade_id != gradeInfo.pre_grade_id);
                int gainPoint = Math.Abs(response.point_result.change_point);
                if (response.vod != 0)
                {
                    // Takes pre_grade_id + 1 as the master key of the next grade; needPoint is
                    // that grade's mgr_point minus the player's points.
                    var nextNeedPoint = (int)MasterData.Get<Data.Gen.MstGrade>(((int)(gradeInfo.pre_grade_id + 1)).ToString()).mgr_point;
                    var needPoint = nextNeedPoint - preGradePoint;
                    // Each tick moves one point: gainPoint and needPoint both drop by 1. Example:
                    // with pre_grade_point 80, a next threshold of 100 and a gain of 30, the grade
                    // rises after 20 ticks. needPoint then becomes the gap between the next two
                    // thresholds, say 150 - 100 = 50, and the last 10 ticks leave it at 40.
                    this.mStream = BattleObservable.CreateTimeScaledTimeSpanObservable(0.03f)
                        .Subscribe(_ =>
                        {
                            /// クリック時スキップ
                            if (mIsClicked && mStream != null)
                            {
                                mStream.Dispose();
                                mStream = null;
                            }

                            if (0 < gainPoint)
                            {
                                /// 增長中声
                                SoundManager.Play(SoundID.SE_0053, true, 1);
                                gainPoint--;
                                needPoint--;
                                /// 升阶段
                                if (needPoint <= 0 && response.vod != 0)
                                {
                                    // Grade ids are taken as consecutive: the next grade is
                                    // gradeId + 1.
                                    gradeId++;

                                    if (gradeInfo.new_grade_id != 0 && gradeId == gradeInfo.new_grade_id)
                                    {
                                        // The voice plays only when the count reaches the grade
                                        // the server reported.
                                        SoundManager.Play(SystemVoiceID.v_005_003_004, true, 1);
                                    }

                                    /// 升阶能Level Up
                                    FxLevelUp.Stop();
                                    FxLevelUp.Play();
                                    SoundManager.Play(SoundID.SE_0054, true, 1);

                                    SetGrade(gradeId);

                                    // Below the limit, the next gap comes from master thresholds.
                                    // At the limit, the panel shows the limit text and the stream
                                    // stops, even with points left.
                                    if (gradeId != limitGradeId)
                                    {
                                        nextNeedPoint = (int)MasterData.Get<Data.Gen.MstGrade>(((int)(gradeId + 1)).ToString()).mgr_point;
                                        preGradePoint = (int)MasterData.Get<Data.Gen.MstGrade>(((int)(gradeId)).ToString()).mgr_point;
                                        needPoint = nextNeedPoint - preGradePoint;
                                    }
                                    else
                                    {
                                        UpdateGradePoint(response, gradeId, gainPoint, needPoint);
                                        if (mStream != null)
                                        {
                                            mStream.Dispose();
                                            mStream = null;
                                        }
                                    }
                                }

                                // Refreshes the labels on every tick with the remaining gain and
                                // need.
                                UpdateGradePoint(response, gradeId, gainPoint, needPoint);
                            }
                            else
                            {
                                // With no points left, the stream stops; the labels take
                                // next_grade_point from the update that follows the wait.
                                needPoint = gradeInfo.next_grade_point;
                                if (mStream != null) 
                                {
                                    mStream.Dispose();
                                    mStream = null;
                                }
                            }
                        });
                    while (this.mStream != null) { yield return null; }
                }
                // Final grade labels: on a win the gain passed is 0, on a loss it is the full
                // loss, and the need always comes from next_grade_point.
                UpdateGradePoint(response, gradeId, (response.vod == 0) ? gainPoint : 0, gradeInfo.next_grade_point);

                /// 最後に文字列表示
                if(mIsClicked ||  response.vod == 0)
                {
                    SoundManager.Play(SoundID.SE_0053, true, 1);

                    gradeId = (gradeInfo.new_grade_id == 0) ? gradeId : (int)gradeInfo.new_grade_id;
                    if (response.vod != 0)
                    {
                        if (isChangeRank)
                        {
                            this.FxLevelUp.Stop();
                            this.FxLevelUp.Play();
                            SoundManager.Play(SoundID.SE_0054, true, 1);
                        }
                    }
                    else if (gradeInfo.new_grade_id != 0)
                    {
                        if (isChangeRank)
                        {
                            this.FxLevelDown.Stop();
                            this.FxLevelDown.Play();
                        }
                    }
                    this.SetGrade(gradeId);
                }
            }

            // Cleared so that the skip tap does not also close the dialog; a fresh tap is needed.
            mIsClicked = false;
            while (!mIsClicked)
            {
                yield return null;
            }

            Close();
        }

        /// Rankのtitleとアイコンを変更
        protected void SetGrade(int gradeId)
        {
            // Reads the grade name from the master keyed by the id string. The icon name is the id
            // minus 401000, padded to two digits: 401012 gives rank_icon_12.
            var master = MasterData.Get<Data.Gen.MstGrade>(gradeId.ToString());
            string name = master.mgr_name;
            this.ClassNameLabel.text = name;
            this.ClassIconSprite.spriteName = string.Format("rank_icon_{0:00}", (gradeId - 401000));
        }

        /// 次のランクに行かなければならないポイント
        protected int GetNeedPoint(EndPvpBattle.EndPvpBattleResponse response)
        {
            // Returns 0 at the limit grade; otherwise the next grade's mgr_point minus
            // pre_grade_point, e.g. 100 - 80 = 20.
            var limitGradeId = int.Parse(MasterData.Get<Data.Gen.MstSettingParams>( "PLAYER_LIMIT_GRADE_ID").sp_value);
            var gradeInfo = response.grade_result;
            int needPoint = 0;

            if (gradeInfo.pre_grade_id != limitGradeId)
            {
                int preGradePoint = gradeInfo.pre_grade_point;
                var nextNeedPoint = (int)MasterData.Get<Data.Gen.MstGrade>(((int)(gradeInfo.pre_grade_id + 1)).ToString()).mgr_point;
                needPoint = nextNeedPoint - preGradePoint;
            }

            return needPoint;
        }

        /// 初期値を変更
        protected void InitGradePoint(EndPvpBattle.EndPvpBattleResponse response, int gainPoint)
        {
            // Same as the first update in Setup, but with a chosen gain.
            this.UpdateGradePoint(response, response.grade_result.pre_grade_id, gainPoint, this.GetNeedPoint(response));
        }

        protected void UpdateGradePoint(EndPvpBattle.EndPvpBattleResponse response, int gradeId, int gainPoint, int needPoint)
        {
            // On a win below the limit, the gain line states the points gained in yellow NGUI
            // color markup. On a win at the limit, that line is hidden and the limit notice shows
            // instead. On a loss, it states the points lost in red. The next-grade line shows
            // needPoint below the limit, is hidden at the limit on a win, and shows 0 at the limit
            // on a loss.
            var limitGradeId = int.Parse(MasterData.Get<Data.Gen.MstSettingParams>( "PLAYER_LIMIT_GRADE_ID").sp_value);

            if (response.vod != 0)
            {
                if (gradeId != limitGradeId)
                {
                    this.GainClassExpLabel.text = string.Format("階級ポイントを [ffff00]{0}pt[-] 獲得しました。", gainPoint);
                }
                else
                {
                    this.NotGetGradePointLabel.gameObject.SetActive(true);
                    this.NotGetGradePointLabel.text = "階級上限に達しました。\n上限開放をお待ちください。";
                    this.GainClassExpLabel.enabled = false;
                }
            }
            else
            {
                this.GainClassExpLabel.text = string.Format("階級ポイントを [ff0000]{0}pt[-] 失いました。", gainPoint);
            }

            /// 最大階級を超えた場合は特別設定
            if (gradeId != limitGradeId)
            {
                this.ToNextClassLabel.text = string.Format("次の階級まで [ffff00]{0}pt[-] です。", needPoint);
            }
            else
            {
                /// 勝利時
                if (response.vod != 0)
                {
                    this.ToNextClassLabel.enabled = false;
                }
                else
                {
                    this.ToNextClassLabel.text = string.Format("次の階級まで [ffff00]0pt[-] です。");
                }
            }
        }

        protected IDisposable ViewPoint(float delayTime, int maxValue, UILabel label, int addValue, string fixText, bool isMinus = false)
        {
            // Counts from 0 to maxValue by addValue per tick, clamping the last step and writing
            // point plus fixText on each tick. Example: a max of 5 with a step of 2 shows 2, 4, 5.
            // A maxValue of 0 or less writes 0 once and stops on the first tick. The subscription
            // stops itself through mStream, so the caller must store the returned value there.
            int point = 0;
            return BattleObservable.CreateTimeScaledTimeSpanObservable(delayTime)
                .Subscribe(_ =>
                {
                    /// クリック時スキップ
                    if (mIsClicked && mStream != null)
                    {
                        mStream.Dispose();
                        mStream = null;
                    }

                    if (point < maxValue)
                    {
                        /// 增長中声
                        SoundManager.Play(SoundID.SE_0053, true, 1);
                        /// 増減値を加算
                        point += addValue;

                        /// 超えた場合変更する
                        if (maxValue < point)
                        {
                            point = maxValue;
                        }
                    }

                    label.text = point.ToString() + fixText;

                    if (maxValue <= point && mStream != null) 
                    { 
                        mStream.Dispose(); 
                        mStream = null; 
                    }

                    return;
                });
        }

        protected IDisposable ViewPoint(float delayTime, float maxValue, UILabel label, float addValue)
        {
            // Same count with float steps and one-decimal text. Example: a max of 0.25 in 0.1
            // steps gives 0.1, 0.2, then clamps to 0.25.
            float point = 0;
            return BattleObservable.CreateTimeScaledTimeSpanObservable(delayTime)
                .Subscribe(_ =>
                {
                    /// クリック時スキップ
                    if (mIsClicked && mStream != null)
                    {
                        mStream.Dispose();
                        mStream = null;
                    }

                    if (point < maxValue)
                    {
                        /// 増長中声
                        SoundManager.Play(SoundID.SE_0053, true, 1);
                        /// 増減値を加算
                        point += addValue;

                        /// 超えた場合変更する
                        if (maxValue < point)
                        {
                            point = maxValue;
                        }
                    }

                    label.text = point.ToString("N1");

                    if (maxValue <= point && mStream != null) 
                    { 
                        mStream.Dispose(); 
                        mStream = null; 
                    }

                    return;
                });
        }

        /// <summary>
        /// Only records the tap; the running count-up and the coroutine react to it on their next
        /// step.
        /// </summary>
        public void OnTapScreen()
        {
            mIsClicked = true;
        }

        /// <summary>
        /// Disposes a running count-up so no further ticks touch the labels, then calls the
        /// callback and marks completion. Both OnDestroy and the end of Animation reach it.
        /// </summary>
        public void Close()
        {
            if (mStream != null) { mStream.Dispose(); mStream = null; }

            if (mOnCloseCallback != null) { mOnCloseCallback(); }

            IsCompleted = true;
        }
    }
}
