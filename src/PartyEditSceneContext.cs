/// <summary>
/// 部隊編成シーンのコンテキストです。
/// </summary>
public class PartyEditSceneContext : CharacterSceneContextBase
{
    /// <summary>
    /// Starts from the player's main party when none is set, then takes the always-needed assets
    /// from the previous scene's context.
    /// </summary>
    public PartyEditSceneContext(CharacterSceneContextBase prev)
    {
        // 初期化情報
        if (this.party == null)
        {
            this.party = PlayerData.Status.GetMainParty();
        }

        // 常時必要なアセット
        this.InheritAssetsFrom(prev);
    }

    /// <summary>
    /// 部隊
    /// </summary>
    public Data.Player.Party party { get; set; }
}
