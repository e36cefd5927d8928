/*
 * Holds one player level's exp, ap and cost values. Id is mpl_level as decimal text.
 */
namespace Data.Gen
{
    public class MstPlayerLevel : GenData
    {
        public override string Id { get { return mpl_level.ToString(); } }
        public uint mpl_level { get; set; }
        public uint mpl_exp { get; set; }
        public uint mpl_ap { get; set; }
        public uint mpl_cost { get; set; }
    }
}
