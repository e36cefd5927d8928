/*
 * Maps one mcm_id, whose decimal text is the Id, to seven motion key strings: walk, wait, attack,
 * unison attack, down, death and sortie.
 */
namespace Data.Gen
{
    public class MstCardMotion : GenData
    {
        public override string Id { get { return mcm_id.ToString(); } }
        public uint mcm_id { get; set; }
        public string mcm_walk_motion_key { get; set; }
        public string mcm_wait_motion_key { get; set; }
        public string mcm_attack_motion_key { get; set; }
        public string mcm_unison_attack_motion_key { get; set; }
        public string mcm_down_motion_key { get; set; }
        public string mcm_death_motion_key { get; set; }
        public string mcm_sortie_motion_key { get; set; }
    }
}
