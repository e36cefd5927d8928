/*
 * Holds a leader skill with three slots. Each slot has an effect code with a signed parameter and
 * a condition code with a signed parameter. The codes are uint but the parameters are int, so
 * parameters may be negative. Id is mls_id as text.
 */
namespace Data.Gen
{
    public class MstLeaderSkill : GenData
    {
        public override string Id { get { return mls_id.ToString(); } }
        public uint mls_id { get; set; }
        public string mls_name { get; set; }
        public string mls_text { get; set; }
        public uint mls_skill_attributeid { get; set; }
        public uint mls_effect1 { get; set; }
        public int mls_effect1_param { get; set; }
        public uint mls_cond1 { get; set; }
        public int mls_cond1_param { get; set; }
        public uint mls_effect2 { get; set; }
        public int mls_effect2_param { get; set; }
        public uint mls_cond2 { get; set; }
        public int mls_cond2_param { get; set; }
        public uint mls_effect3 { get; set; }
        public int mls_effect3_param { get; set; }
        public uint mls_cond3 { get; set; }
        public int mls_cond3_param { get; set; }
    }
}
