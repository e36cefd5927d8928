/*
 * Holds four rate values for a card rarity, material rarity and card type id. Id is built from
 * mclbr_card_rarity alone, so the material rarity and type id do not enter it.
 */
namespace Data.Gen
{
    public class MstCardLimitBreakRate : GenData
    {
        public override string Id { get { return mclbr_card_rarity.ToString(); } }
        public uint mclbr_card_rarity { get; set; }
        public uint mclbr_material_card_rarity { get; set; }
        public uint mclbr_card_type_id { get; set; }
        public uint mclbr_diff_attribute_rate { get; set; }
        public uint mclbr_same_attribute_rate { get; set; }
        public uint mclbr_diff_level_rate { get; set; }
        public uint mclbr_same_level_rate { get; set; }
    }
}
