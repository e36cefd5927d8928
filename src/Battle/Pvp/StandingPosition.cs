/*
 * Represents one party standing slot. Its match effect fades in when the living character standing
 * there has a matching position, and fades out otherwise.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Pvp
{
    public class StandingPosition : MonoBehaviour
    {
        [SerializeField] public TweenAlpha MatchEffect;

		protected int mId;

		public int Id { get { return mId; } }

        /// <summary>
        /// キャラクターリストです.
        /// </summary>
        protected List<CharacterAbstract> mCharacterList;

        /// <summary>
        /// プレイヤーです.
        /// </summary>
        protected bool mIsPlayer;

        /// <summary>
        /// プレイヤーかどうかを設定します.
        /// </summary>
        public bool IsPlayer
        {
            set { mIsPlayer = value; }
        }

        public void Initialize(bool isPlayer = true)
        {
			var controller = BattlePvpScene.Instance.Controller;
            // Zeroing both to and from makes the first EffectMatchPosition treat the effect as
            // hidden.
            MatchEffect.to = MatchEffect.from = 0.0f;

			// The slot id is the first character of the GameObject name, so a name like "2Pos"
			// gives 2; a name that does not start with a digit makes int.Parse throw.
			mId = int.Parse(transform.name.Substring(0, 1));
			mCharacterList = isPlayer ? controller.PlayerParty.CharacterList : controller.OpponentParty.CharacterList;
        }

        public void Dispose()
        {
        }

		public void EffectMatchPosition()
		{
			// Only the first living character whose PositionId equals this slot counts, and if
			// there is none the effect fades out. MatchPositionList is indexed by the slot id.
			var character = mCharacterList.FirstOrDefault(p => mId == p.PositionId && p.IsAlive);
			bool isMatchPosition = null != character ? character.MatchPositionList[mId] : false;

			if (isMatchPosition)
			{
				// The tween's to value serves as the current state, so a 0.2 second fade starts
				// only when the wanted state changes. The returned tweener replaces MatchEffect
				// for the next check.
				if (MatchEffect.to == 0.0f)
				{
					MatchEffect = TweenAlpha.Begin(MatchEffect.gameObject, 0.2f, 1.0f);
                    MatchEffect.style = UITweener.Style.Once;
				}
			}
			else
			{
				if (MatchEffect.to == 1.0f)
				{
					MatchEffect = TweenAlpha.Begin(MatchEffect.gameObject, 0.2f, 0.0f);
                    MatchEffect.style = UITweener.Style.Once;
				}
			}
		}
    }
}
