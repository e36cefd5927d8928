/*
 * A PlayerStatus subtype for a support character that adds the supporter's identity, card data,
 * use count and its own leader skill.
 */
namespace Battle.Main
{
    public class SupporterStatus : PlayerStatus
    {
        public LeaderSkill LeaderSkill;

        /// <summary>
        /// 必殺技使用回数.
        /// </summary>
        public int SkillCost;

        /// <summary>
        /// Runs the base constructor first, so the shared strengthen table is loaded and level-0
        /// rates apply before these values are set.
        /// </summary>
        public SupporterStatus(int playerId, string name, int level, int grade, int cardId, int cardLevel, int cardSpecialSkillLevel, bool isFriend = false)
            : base() 
        {
            PlayerId = playerId;
            Name = name;
            Level = level;
            Grade = grade;
            // The base class keeps CardId as a string, so the numeric id is converted.
            CardId = cardId.ToString();
            CardLevel = cardLevel;
            CardSpecialSkillLevel = cardSpecialSkillLevel;
            IsFriend = isFriend;
        }
        public SupporterStatus()
            : base()
        {
        }

        /// <summary>
        /// プレイヤーのマスタ固有ID.
        /// </summary>
        public int PlayerId { get; set; }

        /// <summary>
        /// サポーターのグレード
        /// </summary>
        public int Grade { get; set; }

        /// <summary>
        /// カードレベル
        /// </summary>
        public int CardLevel { get; set; }

        /// <summary>
        /// カード経験値
        /// </summary>
        public int CardExp { get; set; }

        public int CardSpecialSkillLevel { get; set; }
        public bool IsFriend { get; set; }
        public string LastLoginDate { get; set; }
        public int Point { get; set; }
    }
}
