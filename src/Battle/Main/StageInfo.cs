/*
 * Per-stage data used by stat and damage calculations. LeaderSkill and FieldEffects are read by
 * index, in step with each character's IsAffectedLeaderSkill and IsAffectedFieldEffect flags.
 */
namespace Battle.Main
{
	[System.Serializable]
	public class StageInfo
    {
        public string StageName;
        public int Way;
        public int StartPoint;
        public UnityEngine.Texture2D BgImage;
        public bool IsBossStage;
        public float[] PlaceBonus;
        public LeaderSkill LeaderSkill;
        public LeaderSkill SupporterSkill;
        public int LoseGradePoint;
        public int LoseRankingPoint;
        /// <summary>
        /// Index i here matches index i of every character's IsAffectedFieldEffect array.
        /// </summary>
        public FieldEffect[] FieldEffects;
    }
}
