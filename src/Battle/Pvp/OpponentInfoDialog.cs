/*
 * Fills the pre-battle versus dialog with both sides' data read from BattlePvpScene: names, team
 * level and name, league, rank icon, leader skill with a grayed-out state, used-item icons, and
 * one card icon per party slot. Setup also starts a countdown, and the close button works only
 * after that countdown has run out. Close stops the timer, hides the dialog and runs the optional
 * close callback. OnDestroy clears the callback first, so destruction hides the dialog without
 * reporting a close.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Battle.Pvp
{
    public class OpponentInfoDialog : MonoBehaviour
    {
        [SerializeField] protected UIButton Button;

        [SerializeField] protected UILabel Title1;

        [SerializeField] protected UILabel Title2;

		[SerializeField] protected UILabel PlayerName;

		[SerializeField] protected UILabel PlayerTeamLevel;

		[SerializeField] protected UILabel PlayerTeamName;

		[SerializeField] protected UILabel PlayerSkillName;

		[SerializeField] protected UILabel PlayerSkillDescription;

		[SerializeField] protected UISprite PlayerGrade;

		[SerializeField] protected UILabel OpponentName;

		[SerializeField] protected UILabel OpponentTeamLevel;

		[SerializeField] protected UILabel OpponentTeamName;

		[SerializeField] protected UILabel OpponentSkillName;

		[SerializeField] protected UILabel OpponentSkillDescription;

		[SerializeField] protected UISprite OpponentGrade;

		[SerializeField] protected PvpPlayerCardIcon CardIcon;

        [SerializeField] protected GameObject[] PlayerIconFrames;

        [SerializeField] protected GameObject[] OpponentIconFrames;

        [SerializeField] protected UISprite PlayerLeaderMarkObject;

        [SerializeField] protected UISprite OpponentLeaderMarkObject;

		[SerializeField] protected UISprite PlayerLeaderSkillUnusableIcon;

		[SerializeField] protected UISprite OpponentLeaderSkillUnusableIcon;

        [SerializeField] protected GameObject ItemTabletIcon;

        [SerializeField] protected GameObject ItemUnisonIcon;

        protected float mDelayTime;

        protected System.Action mOnCloseCallback;

        /// <summary>
        /// Subscription for the skip countdown; Close disposes it and sets it to null, so a second
        /// Close leaves it alone.
        /// </summary>
        protected System.IDisposable mStream;

        /// <summary>
        /// Becomes true once mDelayTime reaches zero and stays true; OnClickCloseButton ignores
        /// taps until then.
        /// </summary>
        protected bool mEnableSkip;

        protected readonly Color GRAY_COLOR = new Color(0.6f, 0.6f, 0.6f);

        protected void OnDestroy()
        {
            // Cleared before Close so the callback is not invoked while the object is being
            // destroyed.
            mOnCloseCallback = null;
            Close();
        }

        /// <summary>
        /// 対戦者の情報を設定する.
        /// </summary>
        public void Setup(float time, System.Action onClose = null)
        {
            var context = BattlePvpScene.Instance;
            var controller = context.Controller;
            var playerParty = controller.PlayerParty;
            var opponentParty = controller.OpponentParty;
            var sceneContext = context.Context;
            var playerStatus = sceneContext.PlayerStatus;
            var opponentStatus = sceneContext.OpponentStatus;

            // The leader mark is reparented into the icon frame at the party's LeaderId, so
            // LeaderId must index PlayerIconFrames; passing false keeps its local position
            // relative to the new parent.
            PlayerLeaderMarkObject.transform.SetParent(PlayerIconFrames[playerParty.LeaderId].transform, false);
            PlayerLeaderMarkObject.enabled = true;
            OpponentLeaderMarkObject.transform.SetParent(OpponentIconFrames[opponentParty.LeaderId].transform, false);
            OpponentLeaderMarkObject.enabled = true;

            mDelayTime = time;
            mOnCloseCallback = onClose;
            EventDelegate.Add(Button.onClick, OnClickCloseButton);

            Title1.text = string.Format(sceneContext.BeginBattleResponse.pvp_info.pvp_title1 + "\n" + sceneContext.BeginBattleResponse.pvp_info.pvp_title2);
            Title2.text = playerStatus.LeagueName;

            // 自身情報の設定.
            PlayerName.text = playerStatus.Name;
			PlayerTeamLevel.text = playerStatus.ForceLevel.ToString();
			PlayerTeamName.text = playerStatus.ForceName;
			PlayerSkillName.text = controller.PlayerParty.LeaderSkill.Name;
			PlayerSkillDescription.text = controller.PlayerParty.LeaderSkill.Text;
			// Grade is offset by 401000 and formatted to two digits, so a grade of 401003 selects
			// sprite "rank_icon_03".
			PlayerGrade.spriteName = string.Format("rank_icon_{0:00}", playerStatus.Grade - 401000);
            // The leader skill's first effect value indexes LEADER_SKILL_PROPER_TABLE. When that
            // value is in range and its entry is false, the unusable icon appears and the skill
            // name and text turn gray; values beyond the table keep the normal look.
            if (controller.PlayerParty.LeaderSkill.Effect[0] < controller.LEADER_SKILL_PROPER_TABLE.Length && !controller.LEADER_SKILL_PROPER_TABLE[controller.PlayerParty.LeaderSkill.Effect[0]])
            {
                PlayerLeaderSkillUnusableIcon.enabled = true;
                PlayerSkillName.color = GRAY_COLOR;
                PlayerSkillDescription.color = GRAY_COLOR;
            }

            // 対戦相手情報の設定.
			OpponentName.text = opponentStatus.Name;
			OpponentTeamLevel.text = opponentStatus.ForceLevel.ToString();
			OpponentTeamName.text = opponentStatus.ForceName;
			OpponentSkillName.text = controller.OpponentParty.LeaderSkill.Name;
			OpponentSkillDescription.text = controller.OpponentParty.LeaderSkill.Text;
			OpponentGrade.spriteName = string.Format("rank_icon_{0:00}", opponentStatus.Grade - 401000);
            if (controller.OpponentParty.LeaderSkill.Effect[0] < controller.LEADER_SKILL_PROPER_TABLE.Length && !controller.LEADER_SKILL_PROPER_TABLE[controller.OpponentParty.LeaderSkill.Effect[0]])
            {
                OpponentLeaderSkillUnusableIcon.enabled = true;
                OpponentSkillName.color = GRAY_COLOR;
                OpponentSkillDescription.color = GRAY_COLOR;
            }

            // Both item icons start hidden and are turned on only by the response data below.
            ItemTabletIcon.SetActive(false);
            ItemUnisonIcon.SetActive(false);
            // 使ったアイテム情報の取得
            if (null != sceneContext.BeginBattleResponse.use_item_info)
            {
                // Takes the first use_item_info entry keyed "501001", or null if there is none; a
                // positive use_item_count then shows the tablet icon.
                var useItemInfo = sceneContext.BeginBattleResponse.use_item_info.Where(i => i.Key == "501001").Select(i => i.Value).FirstOrDefault();
                if (null != useItemInfo && 0 < useItemInfo.use_item_count)
                {
                    ItemTabletIcon.SetActive(true);
                }
            }
            // Only a use_pvp_item_info value of exactly 1 shows the unison item icon.
            if (sceneContext.BeginBattleResponse.use_pvp_item_info == 1)
            {
                ItemUnisonIcon.SetActive(true);
            }

            // 自身部隊情報の設定.
            var players = sceneContext.PlayerList;
            // Slot i of the list maps to icon frame i, so the list must not be longer than
            // PlayerIconFrames; null slots leave their frame empty.
            for (var i = 0; i < players.Count(); ++i)
            {
                if (null != players[i])
                {
                    // A copy of the CardIcon object is added as a child of the frame and then
                    // filled from that character.
                    var cardIcon = NGUITools.AddChild(PlayerIconFrames[i], CardIcon.gameObject);
                    cardIcon.GetComponent<PvpPlayerCardIcon>().SetCard(players[i]);
                }
            }

            // 対戦相手部隊情報の設定.
            var opponents = sceneContext.OpponentList;
            for (var i = 0; i < opponents.Count(); ++i)
            {
                if (null != opponents[i])
                {
                    var cardIcon = NGUITools.AddChild(OpponentIconFrames[i], CardIcon.gameObject);
                    cardIcon.GetComponent<PvpPlayerCardIcon>().SetCard(opponents[i]);
                }
            }

            // Each tick of the 1.0f interval stream takes one from mDelayTime. With a time of 2.5,
            // the values run 1.5, 0.5, -0.5, so skipping is enabled on the third tick.
            mStream = BattleObservable.CreateTimeScaledTimeSpanObservable(1.0f).Subscribe(_ =>
            {
                mDelayTime--;
                if (0.0f >= mDelayTime)
                {
                    mEnableSkip = true;
                }
            });
        }

        /// <summary>
        /// 「×」ボタンが押された時に呼ばれます.
        /// </summary>
        public void OnClickCloseButton()
        {
            if (mEnableSkip)
            {
                // Taps before the countdown finishes are ignored and the dialog stays open.
                Close();
            }
        }

        public void Close()
        {
            if (null != mStream)
            {
                mStream.Dispose();
                mStream = null;
            }
            // Hiding happens before the callback, so the callback sees the dialog already
            // inactive.
            gameObject.SetActive(false);

            if (null != mOnCloseCallback)
            {
                mOnCloseCallback();
            }
        }
    }
}
