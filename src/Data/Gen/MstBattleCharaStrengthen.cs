/*
 * Holds seven uint rate values, one per stat, for a single mbcs_level. Id is that level as decimal
 * text, so level 3 gives "3".
 */
namespace Data.Gen
{
    public class MstBattleCharaStrengthen : GenData
    {
        public override string Id { get { return mbcs_level.ToString(); } }
        public uint mbcs_level { get; set; }
        public uint mbcs_attack_rate { get; set; }
        public uint mbcs_defense_rate { get; set; }
        public uint mbcs_recover_rate { get; set; }
        public uint mbcs_hitpoint_rate { get; set; }
        public uint mbcs_unison_rate { get; set; }
        public uint mbcs_agility_rate { get; set; }
        public uint mbcs_vitality_rate { get; set; }
    }
}
