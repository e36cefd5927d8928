/*
 * Holds a key, value and comment setting row. Id is the key string itself, so a null key makes Id
 * throw.
 */
namespace Data.Gen
{
    public class MstBattleSettingParams : GenData
    {
        public override string Id { get { return mbsp_key.ToString(); } }
        public string mbsp_key { get; set; }
        public string mbsp_value { get; set; }
        public string mbsp_comment { get; set; }
    }
}
