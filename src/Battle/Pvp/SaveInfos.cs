namespace Battle.Pvp
{
    /// <summary>
    /// ゲーム結果に記録するデータ クラス.
    /// </summary>
    public class SaveInfos
    {
        /// <summary>
        /// Plain public fields, kept as fields so the whole result can be serialized as one record.
        /// </summary>
        public int Version;

        /// <summary>
        /// 終了ステータス.
        /// </summary>
        public PvpController.GameStatus Status;

        /// <summary>
        /// 残り時間.
        /// </summary>
        public int TimeLeft;

        /// <summary>
        /// 撃破した敵数.
        /// </summary>
        public int PlayerDefeatingCount;

        /// <summary>
        /// 撃破された敵数.
        /// </summary>
        public int OpponentDefeatingCount;

        /// <summary>
        /// プレイヤーが与えたダメージ数.
        /// </summary>
        public int PlayerTotalDamage;

        /// <summary>
        /// 敵が与えたダメージ数.
        /// </summary>
        public int OpponentTotalDamage;

        /// <summary>
        /// ユニゾン攻撃した回数.
        /// </summary>
        public int UnisonAttackCount;

        /// <summary>
        /// 最大ダメージ数.
        /// </summary>
        public int MaxDamage;

        /// <summary>
        /// クリア時の絆ポイント加算量.
        /// </summary>
        public int UseBondsPoint;
    }
}
