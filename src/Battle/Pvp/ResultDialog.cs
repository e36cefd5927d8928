/*
 * Shows the end-of-battle PvP result: each side's name, level, grade icon and card icons, then
 * animated defeat stars, an optional count-up of damage received, and a result trigger with a
 * voice line. Setup fills the fixed parts from BattlePvpScene.Instance and starts the Animation
 * coroutine. The coroutine runs each timed phase through a UniRx EveryUpdate subscription held in
 * mStream, and waits frame by frame until a tick nulls it. OnTapScreen only raises mIsClicked. The
 * subscriptions read that flag to end a phase early, and the coroutine reads it to jump the phase
 * to its final state. Close disposes any running phase, invokes the close callback and marks
 * IsCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Data;
using WebAPI.Gen;

namespace Battle.Pvp
{
    public class ResultDialog : MonoBehaviour
    {
        [SerializeField]
        protected UILabel PlayerName;

        [SerializeField]
        protected UILabel PlayerTeamLevel;

        [SerializeField]
        protected UILabel PlayerTeamName;

        [SerializeField]
        protected UISprite PlayerGrade;

        [SerializeField]
        protected UILabel OpponentName;

        [SerializeField]
        protected UILabel OpponentTeamLevel;

        [SerializeField]
        protected UILabel OpponentTeamName;

        [SerializeField]
        protected UISprite OpponentGrade;

        [SerializeField]
        protected PvpPlayerCardIcon CardIcon;

        [SerializeField]
        protected GameObject[] PlayerIconFrames;

        [SerializeField]
        protected GameObject[] OpponentIconFrames;

        [SerializeField]
        protected GameObject[] PlayerStar;

        [SerializeField]
        protected GameObject[] OpponentStar;

        [SerializeField]
        protected UILabel PlayerIncomingDamageLabel;

        [SerializeField]
        protected UILabel OpponentIncomingDamageLabel;

        [SerializeField]
        protected UISprite PlayerLeaderMarkObject;

        [SerializeField]
        protected UISprite OpponentLeaderMarkObject;

        [SerializeField]
        protected Animator ResultEffect;

        /// <summary>
        /// Invoked by Close. Assigned near the end of Setup and cleared in OnDestroy, so destroying
        /// the dialog does not fire it.
        /// </summary>
        protected Action mOnCloseCallback;

        /// <summary>
        /// Subscription of the phase now running. Its own ticks dispose and null it when done, and
        /// the coroutine polls it for null to move on, so anything that disposes it must also null
        /// it.
        /// </summary>
        protected IDisposable mStream;

        /// <summary>
        /// Set by OnTapScreen and not cleared between the star and damage phases, so one tap skips
        /// both. It is cleared before the final wait, so closing needs a fresh tap.
        /// </summary>
        protected bool mIsClicked;

        protected float mDelayTime = 3;

        /// <summary>
        /// False from Setup until Close runs, so an owner can poll it to learn the dialog has
        /// finished.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Clears the callback first, so the Close run here only disposes a live subscription and
        /// does not call back into an owner during destruction.
        /// </summary>
        protected void OnDestroy()
        {
            mOnCloseCallback = null;
            Close();
        }

        /// <summary>
        /// Needs BattlePvpScene.Instance with its Controller and Context in place. response.vod
        /// must be 0, 1 or 2, because Animation indexes three-entry arrays with it.
        /// </summary>
        public void Setup(EndPvpBattle.EndPvpBattleResponse response, Action onClose = null)
        {
            var main = BattlePvpScene.Instance;

            Party playerParty = main.Controller.PlayerParty;
            Party opponentParty = main.Controller.OpponentParty;
            var context = main.Context;
            var playerStatus = context.PlayerStatus;
            var opponentStatus = context.OpponentStatus;

            IsCompleted = false;

            PlayerName.text                     = playerStatus.Name;
            PlayerTeamLevel.text                = playerStatus.ForceLevel.ToString();
            PlayerTeamName.text                 = playerStatus.ForceName;
            // The sprite name is the grade minus 401000, zero-padded to two digits: a grade of
            // 401007 gives rank_icon_07.
            PlayerGrade.spriteName              = string.Format("rank_icon_{0:00}", (playerStatus.Grade - 401000));

            OpponentName.text                   = opponentStatus.Name;
            OpponentTeamLevel.text              = opponentStatus.ForceLevel.ToString();
            OpponentTeamName.text               = opponentStatus.ForceName;
            OpponentGrade.spriteName            = string.Format("rank_icon_{0:00}", (opponentStatus.Grade - 401000));

            // Moves the single leader mark under the frame at the leader's index, keeping its
            // local transform. LeaderId must be a valid index into the frame array.
            PlayerLeaderMarkObject.transform.SetParent(PlayerIconFrames[playerParty.LeaderId].transform, false);
            PlayerLeaderMarkObject.enabled      = true;

            OpponentLeaderMarkObject.transform.SetParent(OpponentIconFrames[opponentParty.LeaderId].transform, false);
            OpponentLeaderMarkObject.enabled    = true;

            // Damage totals are shown only when vod is not 2 and both sides defeated the same
            // number. Otherwise dashes go in now, and Animation applies the same test again.
            if (response.vod == 2 || main.Controller.PlayerParty.DefeatingCount != main.Controller.OpponentParty.DefeatingCount)
            {
                PlayerIncomingDamageLabel.text      = "-";
                OpponentIncomingDamageLabel.text    = "-";
            }
            var playerList = context.PlayerList;
            // Slot i of the list maps to icon frame i, so the list must not be longer than the
            // frame array. Null slots leave their frame empty.
            for (int i = 0; i < playerList.Count(); i++)
            {
                if (null == playerList[i]) { continue; }
                // NGUITools.AddChild instantiates a copy of the CardIcon template under the frame,
                // so the template itself is only read.
                var go = NGUITools.AddChild(PlayerIconFrames[i], CardIcon.gameObject);
                go.GetComponent<PvpPlayerCardIcon>().SetCard(playerList[i]);
            }

            var opponentList = context.OpponentList;
            for (int i = 0; i < opponentList.Count(); i++)
            {
                if (null == opponentList[i]) { continue; }
                var go = NGUITools.AddChild(OpponentIconFrames[i], CardIcon.gameObject);
                go.GetComponent<PvpPlayerCardIcon>().SetCard(opponentList[i]);
            }

            // Stored before the coroutine starts, so any later Close reaches it.
            mOnCloseCallback = onClose;

            // Held at x = -2 until the first EveryUpdate tick of the star phase moves the dialog
            // to the origin.
            this.transform.position = new Vector3(-2, 0);

            StartCoroutine(this.Animation(response.vod));
        }

        /// <summary>
        /// Only records the tap; the running subscription and the coroutine react to it on their
        /// next frame.
        /// </summary>
        public void OnTapScreen()
        {
            mIsClicked = true;
        }

        /// <summary>
        /// Disposes a running phase first so no further ticks touch the labels, then calls the
        /// callback and marks completion. Both OnDestroy and the end of Animation reach it.
        /// </summary>
        public void Close()
        {
            if (mStream != null) 
            { 
                mStream.Dispose(); 
                mStream = null; 
            }

            if (mOnCloseCallback != null) { mOnCloseCallback(); }

            IsCompleted = true;
        }

        /// <summary>
        /// Runs the star phase, then the damage phase, then the result trigger, each after mStream
        /// becomes null. It then waits for a tap and closes.
        /// </summary>
        protected IEnumerator Animation(int vod)
        {
            var main = BattlePvpScene.Instance;
            PvpController controller = main.Controller;
            int plIndex = 0;
            int opIndex = 0;
            // Seconds since the last star step; reset to 0 after each 0.5 s step.
            float timer = 0.0f;

            int playerDefeatingCount = controller.PlayerParty.DefeatingCount;
            int opponentDefeatingCount = controller.OpponentParty.DefeatingCount;
            // Every 0.5 s, one more star lights on each side that still has stars left, with a
            // sound per star. Example: 2 player defeats and 1 opponent defeat light both first
            // stars at 0.5 s and the second player star at 1.0 s. The phase ends at 1.5 s, because
            // the end test runs before the step. Each star array needs at least DefeatingCount
            // entries.
            mStream = Observable.EveryUpdate()
                .Subscribe(_ =>
                {
                    this.transform.position = Vector3.zero;
                    timer += Time.deltaTime;
                    // A tap ends the phase, but the rest of this tick still runs, so one more star
                    // may light.
                    if (mIsClicked && mStream != null)
                    {
                        mStream.Dispose();
                        mStream = null;
                    }

                    if (0.5f <= timer)
                    {
                        if (plIndex >= playerDefeatingCount && opIndex >= opponentDefeatingCount && mStream != null)
                        {
                            mStream.Dispose();
                            mStream = null;
                        }

                        if (plIndex < playerDefeatingCount)
                        {
                            PlayerStar[plIndex].SetActive(true);
                            SoundManager.Play(SoundID.SE_0038, true, 1);
                            plIndex++;
                        }

                        if (opIndex < opponentDefeatingCount)
                        {
                            OpponentStar[opIndex].SetActive(true);
                            SoundManager.Play(SoundID.SE_0038, true, 1);
                            opIndex++;
                        }

                        timer = 0;
                    }

                    return;
                });
            // Yields one frame at a time until a tick disposes the phase and nulls mStream.
            while (mStream != null) { yield return null; }

            // After a skipped phase, every star each side earned turns on at once, with a single
            // sound.
            if (mIsClicked)
            {
                SoundManager.Play(SoundID.SE_0038, false, 2);

                for (int i = 0; i < playerDefeatingCount; i++) { PlayerStar[i].SetActive(true); }
                for (int i = 0; i < opponentDefeatingCount; i++) { OpponentStar[i].SetActive(true); }
            }

            /// 自分のparty総被ダメージ
            int playerTotalIncomingDamage = controller.PlayerParty.TotalIncomingDamage;
            /// 相手のparty総被ダメージ
            int opponentTotalIncomingDamage = controller.OpponentParty.TotalIncomingDamage;

            // Same test as in Setup. When it passes, the labels hold the totals briefly, and the
            // count-up below overwrites them from its first tick.
            if (vod != 2 && main.Controller.PlayerParty.DefeatingCount == main.Controller.OpponentParty.DefeatingCount)
            {
                PlayerIncomingDamageLabel.text      = playerTotalIncomingDamage.ToString();
                OpponentIncomingDamageLabel.text    = opponentTotalIncomingDamage.ToString();
            }
            else
            {
                PlayerIncomingDamageLabel.text      = "-";
                OpponentIncomingDamageLabel.text    = "-";
            }

            // The damage count-up runs only in that same case; otherwise the dashes stay.
            if (vod != 2 && main.Controller.PlayerParty.DefeatingCount == main.Controller.OpponentParty.DefeatingCount)
            {
                /// 自分のparty被ダメージ表示カウント
                int playerNowIncomingDamage = 0;
                /// 相手のparty被ダメージ表示カウント
                int opponentNowIncomingDamage = 0;

                /// 表示カウント数を加算する値
                int incleaseValue = playerTotalIncomingDamage <= opponentTotalIncomingDamage ? opponentTotalIncomingDamage : playerTotalIncomingDamage;
                // The step is fixed once, from the larger total and the frame time at this moment,
                // so at a steady frame rate the count takes about 4 seconds. Example: totals of
                // 1000 and 600 at a 0.016 s frame give 1000 * 0.004 = 4 per tick, about 250 ticks.
                // Small totals fall back to a step of 1.
                int addValue = (int)((int)incleaseValue * (Time.deltaTime / 4.0f));
                if (addValue < 1) { addValue = 1; }

                // Both counters climb by the same step each frame and are clamped at their totals.
                // When a counter arrives, the label showing it turns red if that total is below
                // the other side's, white if equal and yellow if above.
                mStream = Observable.EveryUpdate()
                    .Subscribe(_ =>
                    {
                        if (mIsClicked && mStream != null)
                        {
                            mStream.Dispose();
                            mStream = null;
                        }

                        /// 相手代表party側の表示をする
                        if (opponentNowIncomingDamage < opponentTotalIncomingDamage)
                        {
                            opponentNowIncomingDamage += addValue;
                            SoundManager.Play(SoundID.SE_0053, true, 1);

                            /// 指定した値になったら止める
                            if (opponentTotalIncomingDamage <= opponentNowIncomingDamage)
                            {
                                opponentNowIncomingDamage = opponentTotalIncomingDamage;
                                /// 表示色
                                var color = (opponentTotalIncomingDamage <= playerTotalIncomingDamage) ? (opponentTotalIncomingDamage != playerTotalIncomingDamage ? Color.red : Color.white) : new Color(1, 1, 0);
                                PlayerIncomingDamageLabel.color = color;
                            }
                        }

                        /// 自分代表party側の表示をする
                        if (playerNowIncomingDamage < playerTotalIncomingDamage)
                        {
                            playerNowIncomingDamage += addValue;
                            SoundManager.Play(SoundID.SE_0053, true, 1);

                            /// 指定した値になったら止める
                            if (playerTotalIncomingDamage <= playerNowIncomingDamage)
                            {
                                playerNowIncomingDamage = playerTotalIncomingDamage;
                                /// 表示色
                                var color = (playerTotalIncomingDamage <= opponentTotalIncomingDamage) ? (playerTotalIncomingDamage != opponentTotalIncomingDamage ? Color.red : Color.white) : new Color(1, 1, 0);
                                OpponentIncomingDamageLabel.color = color;
                            }
                        }

                        // The player's label shows the opponent's running count and the opponent's
                        // label shows the player's; the colors above follow the same pairing.
                        PlayerIncomingDamageLabel.text      = opponentNowIncomingDamage.ToString();
                        OpponentIncomingDamageLabel.text    = playerNowIncomingDamage.ToString();

                        // The phase ends once both counters equal their totals. A total of 0 is
                        // never stepped and counts as reached at once.
                        if (playerNowIncomingDamage == playerTotalIncomingDamage && opponentNowIncomingDamage == opponentTotalIncomingDamage && mStream != null)
                        {
                            mStream.Dispose();
                            mStream = null;
                        }

                        return;
                    });
                while (mStream != null) { yield return null; }

                // On a skip, the labels jump to the final totals and colors with the same pairing,
                // and the flag is cleared.
                if (mIsClicked)
                {
                    mIsClicked = false;
                    SoundManager.Play(SoundID.SE_0053, true, 1);

                    PlayerIncomingDamageLabel.text      = opponentTotalIncomingDamage.ToString();
                    OpponentIncomingDamageLabel.text    = playerTotalIncomingDamage.ToString();

                    Color color = (opponentTotalIncomingDamage <= playerTotalIncomingDamage) ? (opponentTotalIncomingDamage != playerTotalIncomingDamage ? Color.red : Color.white) : new Color(1, 1, 0);
                    PlayerIncomingDamageLabel.color = color;

                    color = (playerTotalIncomingDamage <= opponentTotalIncomingDamage) ? (playerTotalIncomingDamage != opponentTotalIncomingDamage ? Color.red : Color.white) : new Color(1, 1, 0);
                    OpponentIncomingDamageLabel.color = color;
                }
            }

            // Cleared so that the tap which skipped a phase does not also close the dialog.
            mIsClicked = false;
            // vod indexes both arrays: 0 selects ResultLose, 1 ResultVictory and 2
            // ResultGreatVictory, each with the voice at the same index. Any other value throws.
            string[] animName = { "ResultLose","ResultVictory","ResultGreatVictory" };
            ResultEffect.SetTrigger(animName[vod]);
            string[] voiceName = { SystemVoiceID.v_pvp_016, SystemVoiceID.v_pvp_015, SystemVoiceID.v_pvp_014 };
            BattlePvpScene.PlayVoice(voiceName[vod]);
            // Holds the result on screen until a new tap, then closes, which fires the callback.
            while (!mIsClicked) { yield return null; }

            Close();
        }
    }
}
