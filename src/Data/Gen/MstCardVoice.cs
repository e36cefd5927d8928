/*
 * Holds five voice key strings for one mcv_id. Id is that mcv_id as decimal text.
 */
namespace Data.Gen
{
    public class MstCardVoice : GenData
    {
        public override string Id { get { return mcv_id.ToString(); } }
        public uint mcv_id { get; set; }
        public string mcv_sortie_motion_key { get; set; }
        public string mcv_finish_key { get; set; }
        public string mcv_death_key { get; set; }
        public string mcv_escape_key { get; set; }
        public string mcv_unison_attack_key { get; set; }
    }
}
