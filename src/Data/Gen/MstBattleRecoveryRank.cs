/*
 * Holds a named rank with a condition point and a rate. Id is mbrr_id as decimal text.
 */
namespace Data.Gen
{
    public class MstBattleRecoveryRank : GenData
    {
        public override string Id { get { return mbrr_id.ToString(); } }
        public uint mbrr_id { get; set; }
        public string mbrr_name { get; set; }
        public uint mbrr_cond_point { get; set; }
        public uint mbrr_rate { get; set; }
    }
}
