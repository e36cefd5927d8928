/*
 * Holds the growth inputs MathStatus reads for one card. For each of attack, defense, recover,
 * hitpoint and unison it stores an init, max and limit value plus two rates, one for each growth
 * segment. It also stores the two levels that end those segments. GetSpeed reads mcs_agility.
 * GetMaster fetches this row with the same CardId key that GetInfo uses.
 */
namespace Data.Gen
{
    public class MstCardStatus : GenData
    {
        public override string Id { get { return mcs_id.ToString(); } }
        public uint mcs_id { get; set; }
        /// <summary>
        /// Level 1 maps to the init values, mcs_maxlevel to the max values and mcs_limitlevel to
        /// the limit values.
        /// </summary>
        public uint mcs_maxlevel { get; set; }
        public uint mcs_limitlevel { get; set; }
        public uint mcs_agility { get; set; }
        public uint mcs_vitality { get; set; }
        public uint mcs_normal_resist { get; set; }
        public uint mcs_fit_resist { get; set; }
        public uint mcs_init_attack { get; set; }
        public uint mcs_init_defense { get; set; }
        public uint mcs_init_recover { get; set; }
        public uint mcs_init_hitpoint { get; set; }
        public uint mcs_init_unison { get; set; }
        public uint mcs_max_attack { get; set; }
        public uint mcs_max_defense { get; set; }
        public uint mcs_max_recover { get; set; }
        public uint mcs_max_hitpoint { get; set; }
        public uint mcs_max_unison { get; set; }
        public uint mcs_limit_attack { get; set; }
        public uint mcs_limit_defense { get; set; }
        public uint mcs_limit_recover { get; set; }
        public uint mcs_limit_hitpoint { get; set; }
        public uint mcs_limit_unison { get; set; }
        /// <summary>
        /// Each rate is divided by 1000 and used as the exponent on the segment's progress
        /// fraction, so 1000 gives straight-line growth.
        /// </summary>
        public uint mcs_max_attack_rate { get; set; }
        public uint mcs_max_defense_rate { get; set; }
        public uint mcs_max_recover_rate { get; set; }
        public uint mcs_max_hitpoint_rate { get; set; }
        public uint mcs_max_unison_rate { get; set; }
        public uint mcs_limit_attack_rate { get; set; }
        public uint mcs_limit_defense_rate { get; set; }
        public uint mcs_limit_recover_rate { get; set; }
        public uint mcs_limit_hitpoint_rate { get; set; }
        public uint mcs_limit_unison_rate { get; set; }
    }
}
