namespace Battle.Pvp
{
    /// <summary>
    /// PVPのプレイヤー情報のデータクラス.
    /// </summary>
    public class PvpStatus
    {
        public PvpStatus()
        {
        }

        /// <summary>
        /// 名前を取得、設定します.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ランクを取得、設定します.
        /// </summary>
        public int Grade { get; set; }

        /// <summary>
        /// リーグ名を取得、設定します.
        /// </summary>
        public string LeagueName { get; set; }

        /// <summary>
        /// 部隊名を設定、取得します.
        /// </summary>
        public string ForceName { get; set; }

        /// <summary>
        /// 部隊レベルを設定、取得します.
        /// </summary>
        public int ForceLevel { get; set; }

        /// <summary>
        /// Produces the type name followed by its properties, e.g.
        /// "Battle.Pvp.PvpStatus{Name=...,Grade=...}".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{{{1}}}", base.ToString(), this.ToStringProperties(",", "{0}={1}"));
        }
    }
}
