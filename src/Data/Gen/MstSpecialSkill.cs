/*
 * Holds a special skill with four effect code and signed parameter pairs, plus image, motion and
 * voice strings. GetSkillInfo loads it from a card's skill id. MstSpecialSkillExtension scores
 * mss_effect1 alone and turns mss_voice_key into a "Voice/" path.
 */
namespace Data.Gen
{
    public class MstSpecialSkill : GenData
    {
        public override string Id { get { return mss_id.ToString(); } }
        public uint mss_id { get; set; }
        public string mss_name { get; set; }
        public string mss_text { get; set; }
        public uint mss_skill_attributeid { get; set; }
        public string mss_image { get; set; }
        public uint mss_effect1 { get; set; }
        public int mss_effect1_param { get; set; }
        public uint mss_effect2 { get; set; }
        public int mss_effect2_param { get; set; }
        public uint mss_effect3 { get; set; }
        public int mss_effect3_param { get; set; }
        public uint mss_effect4 { get; set; }
        public int mss_effect4_param { get; set; }
        public string mss_motion_key { get; set; }
        public string mss_voice_key { get; set; }
        public string mss_voice_text { get; set; }
    }
}
