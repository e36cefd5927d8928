/*
 * Holds a base price and a level bonus for a type and rarity. Id holds only mcsp_type_id.
 */
namespace Data.Gen
{
    public class MstCardSellPrice : GenData
    {
        public override string Id { get { return mcsp_type_id.ToString(); } }
        public uint mcsp_type_id { get; set; }
        public uint mcsp_rarity { get; set; }
        public uint mcsp_base_price { get; set; }
        public uint mcsp_level_bonus { get; set; }
    }
}
