/*
 * Holds an item's name, type, param and text. The start and end dates are kept as strings and are
 * not parsed here.
 */
namespace Data.Gen
{
    public class MstItem : GenData
    {
        public override string Id { get { return mi_id.ToString(); } }
        public uint mi_id { get; set; }
        public string mi_name { get; set; }
        public uint mi_type { get; set; }
        public uint mi_param { get; set; }
        public string mi_text { get; set; }
        public string mi_startdate { get; set; }
        public string mi_enddate { get; set; }
    }
}
