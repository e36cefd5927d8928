/*
 * Holds a named type with three effect slots. Each slot has an effect type code and separate
 * flont, behind and side parameters. The numeric suffix ties them together, so mct_effect_type2
 * goes with the three param2 fields. Id is mct_id as text.
 */
namespace Data.Gen
{
    public class MstCharaType : GenData
    {
        public override string Id { get { return mct_id.ToString(); } }
        public uint mct_id { get; set; }
        public string mct_name { get; set; }
        public uint mct_effect_type1 { get; set; }
        public uint mct_effect_flont_param1 { get; set; }
        public uint mct_effect_behind_param1 { get; set; }
        public uint mct_effect_side_param1 { get; set; }
        public uint mct_effect_type2 { get; set; }
        public uint mct_effect_flont_param2 { get; set; }
        public uint mct_effect_behind_param2 { get; set; }
        public uint mct_effect_side_param2 { get; set; }
        public uint mct_effect_type3 { get; set; }
        public uint mct_effect_flont_param3 { get; set; }
        public uint mct_effect_behind_param3 { get; set; }
        public uint mct_effect_side_param3 { get; set; }
    }
}
