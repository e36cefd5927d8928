/*
 * Pairs mcc_id, which as text becomes the Id, with an mcc_cid value.
 */
namespace Data.Gen
{
    public class MstCardCollection : GenData
    {
        public override string Id { get { return mcc_id.ToString(); } }
        public uint mcc_id { get; set; }
        public uint mcc_cid { get; set; }
    }
}
