/*
 * Holds one grade's name, point value and three bonus type and param pairs.
 * PlayerStatusExtension.GetPartyCostBonus fetches it by the player's grade and sums each param
 * whose type is 4.
 */
namespace Data.Gen
{
    public class MstGrade : GenData
    {
        public override string Id { get { return mgr_id.ToString(); } }
        public uint mgr_id { get; set; }
        public string mgr_name { get; set; }
        public uint mgr_point { get; set; }
        public uint mgr_bonus_type1 { get; set; }
        public uint mgr_bonus_param1 { get; set; }
        public uint mgr_bonus_type2 { get; set; }
        public uint mgr_bonus_param2 { get; set; }
        public uint mgr_bonus_type3 { get; set; }
        public uint mgr_bonus_param3 { get; set; }
    }
}
