/*
 * Holds a named unison rank. GetUnisonRank picks the row with the highest mbur_need_point not
 * above a party's total unison.
 */
namespace Data.Gen
{
    public class MstBattleUnisonRank : GenData
    {
        public override string Id { get { return mbur_id.ToString(); } }
        public uint mbur_id { get; set; }
        public string mbur_name { get; set; }
        public uint mbur_need_point { get; set; }
        public uint mbur_rate { get; set; }
    }
}
