/*
 * Holds a tip's text and an mti_image field that is a number, not a string.
 */
namespace Data.Gen
{
    public class MstTips : GenData
    {
        public override string Id { get { return mti_id.ToString(); } }
        public uint mti_id { get; set; }
        public string mti_text { get; set; }
        public uint mti_image { get; set; }
    }
}
