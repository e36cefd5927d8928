/*
 * Holds a level and its exp value. Id is mcep_id alone, so the level does not enter it.
 */
namespace Data.Gen
{
    public class MstCardExpPattern : GenData
    {
        public override string Id { get { return mcep_id.ToString(); } }
        public uint mcep_id { get; set; }
        public uint mcep_level { get; set; }
        public uint mcep_exp { get; set; }
    }
}
