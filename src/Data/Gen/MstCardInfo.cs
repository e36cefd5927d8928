/*
 * Holds one card's master row: profile text and image strings, numeric codes such as mci_rarity
 * and mci_card_type_id, six sortie cost values, four special-skill ids, a leader-skill id and six
 * best-place values. PlayerCardExtension.GetInfo fetches the row with the card's CardId as the
 * key, and GetSkillInfo follows one of the four special-skill ids to an MstSpecialSkill row. Age,
 * height and weight are signed ints, while the codes and ids are uint.
 */
namespace Data.Gen
{
    public class MstCardInfo : GenData
    {
        /// <summary>
        /// Id is mci_id as decimal text, so it has the same form as the key GetInfo passes.
        /// </summary>
        public override string Id { get { return mci_id.ToString(); } }
        public uint mci_id { get; set; }
        public string mci_name { get; set; }
        public string mci_alias { get; set; }
        public uint mci_race { get; set; }
        public string mci_community { get; set; }
        public int mci_age { get; set; }
        public string mci_birthday { get; set; }
        public int mci_height { get; set; }
        public int mci_weight { get; set; }
        public uint mci_blood_type { get; set; }
        public string mci_icon { get; set; }
        public string mci_image { get; set; }
        public string mci_sd_image { get; set; }
        public string mci_bg_image { get; set; }
        public string mci_text { get; set; }
        public uint mci_attribute_id { get; set; }
        public uint mci_battle_type_id { get; set; }
        public uint mci_card_type_id { get; set; }
        public uint mci_rarity { get; set; }
        public uint mci_exppattern_id { get; set; }
        public uint mci_mixpattern_id { get; set; }
        public uint mci_motion_id { get; set; }
        public uint mci_voice_id { get; set; }
        public uint mci_teamcost { get; set; }
        public uint mci_sortiecost_lv0 { get; set; }
        public uint mci_sortiecost_lv1 { get; set; }
        public uint mci_sortiecost_lv2 { get; set; }
        public uint mci_sortiecost_lv3 { get; set; }
        public uint mci_sortiecost_lv4 { get; set; }
        public uint mci_sortiecost_lv5 { get; set; }
        /// <summary>
        /// GetSkillInfo maps SkillLevel 1 to 4 onto these four ids in order; the overload that
        /// takes a level treats an id of 0 as no skill and returns null.
        /// </summary>
        public uint mci_specialskill1_id { get; set; }
        public uint mci_specialskill2_id { get; set; }
        public uint mci_specialskill3_id { get; set; }
        public uint mci_specialskill4_id { get; set; }
        public uint mci_leaderskill_id { get; set; }
        public uint mci_best_place_flont1 { get; set; }
        public uint mci_best_place_flont2 { get; set; }
        public uint mci_best_place_side1 { get; set; }
        public uint mci_best_place_side2 { get; set; }
        public uint mci_best_place_behind1 { get; set; }
        public uint mci_best_place_behind2 { get; set; }
    }
}
