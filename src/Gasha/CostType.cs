namespace Gasha
{
    /// <summary>
    /// 消費物タイプ (GetGashaList の cost_type)
    /// </summary>
    public enum CostType
    {
        Stone = 1,      //鬼呪石
        Medal = 2,      //メダル
        Item = 3,       //アイテム (pay_item_id のアイテム)
    }
}
