namespace Gasha
{
    /// <summary>
    /// ガシャボタンタイプ (GetGashaList の gasha_type)
    /// </summary>
    public enum GashaType
    {
        Normal = 1,     //シングル
        Box = 2,        //ボックスのシングル
        Normal11 = 3,   //11連続
        Box11 = 4,      //ボックスの11連続
    }
}
