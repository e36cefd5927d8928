/*
 * Gives a cost for a rarity and level pair. Id carries only the rarity, not the level.
 */
namespace Data.Gen
{
    public class MstCardLimitBreakCost : GenData
    {
        public override string Id { get { return mclbc_card_rarity.ToString(); } }
        public uint mclbc_card_rarity { get; set; }
        public uint mclbc_level { get; set; }
        public uint mclbc_cost { get; set; }
    }
}
