/*
 * Holds a key and value setting row. MathAP fetches one by key and parses its sp_value with
 * int.Parse.
 */
namespace Data.Gen
{
    public class MstSettingParams : GenData
    {
        public override string Id { get { return sp_key.ToString(); } }
        public string sp_key { get; set; }
        public string sp_value { get; set; }
        public string sp_comment { get; set; }
    }
}
