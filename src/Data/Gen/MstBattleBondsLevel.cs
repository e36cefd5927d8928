/*
 * Holds one master row keyed by mbbl_level, whose decimal text is the Id, with cost, rate and max
 * bonds values.
 */
namespace Data.Gen
{
    public class MstBattleBondsLevel : GenData
    {
        public override string Id { get { return mbbl_level.ToString(); } }
        public uint mbbl_level { get; set; }
        public uint mbbl_cost { get; set; }
        public uint mbbl_rate { get; set; }
        public uint mbbl_max_bonds { get; set; }
    }
}
