/*
 * Holds a key, value and comment setting row. Id is the key string itself, and a null key throws.
 */
namespace Data.Gen
{
    public class MstPvPSettingParam : GenData
    {
        public override string Id { get { return mpsp_key.ToString(); } }
        public string mpsp_key { get; set; }
        public string mpsp_value { get; set; }
        public string mpsp_comment { get; set; }
    }
}
