/*
 * Holds the PvP party being edited, plus its cost limit and bonus. When no party is given, the
 * constructor copies the player's stored PvP party and fills in a default name. A zero limitCost
 * means the limit is taken from master data, or from the player's own party cost when that setting
 * is 0.
 */
using Data.Gen;

public class PartyEditPvpSceneContext : CharacterSceneContextBase
{
    /// <summary>
    /// 部隊編集画面状態を保持するためのクラス
    /// </summary>
    /// <param name="prev">前のシーンのコンテキスト</param>
    /// <param name="party">予め _Party_ インスタンスを設定する場合に指定（オフライン編集）</param>
    public PartyEditPvpSceneContext(CharacterSceneContextBase prev, Data.Player.PvpParty party = null, int limitCost = 0, int bonusCost = 0)
    {
        // 前のシーンと引き継ぐもの
        InheritAssetsFrom(prev);

        // 部隊情報
        Party = party;

        // 制限コスト
        LimitCost = limitCost;

        // ボーナスコスト
        BonusCost = bonusCost;

        // The copy lets edits stay on this instance until they are saved.
        if (Party == null)
        {
            Party = new Data.Player.PvpParty();
            Party.Name = PlayerData.PvpParty.Name;
            Party.LeaderIndex = PlayerData.PvpParty.LeaderIndex;
            Party.Leader = PlayerData.PvpParty.Leader;
            Party.Member1 = PlayerData.PvpParty.Member1;
            Party.Member2 = PlayerData.PvpParty.Member2;
            Party.Member3 = PlayerData.PvpParty.Member3;
            Party.Member4 = PlayerData.PvpParty.Member4;
        }

        // 部隊名未設定時
        if (string.IsNullOrEmpty(Party.Name))
        {
            // 特務部隊
            Party.Name = "特務部隊";
        }

        // 制限コストが未計算の場合
        if (LimitCost == 0)
        {
            // int.Parse throws if the setting value is not a plain integer.
            int maxCost = int.Parse(MasterData.Get<MstPvPSettingParam>("PVP_BATTLE_PARTY_MAX_COST").mpsp_value);
            if (maxCost == 0)
            {
                // プレイヤーの所持コストを適用する
                LimitCost = PlayerData.Status.PartyCost;
                // A bonusCost passed by the caller is kept only when limitCost is nonzero; here it
                // is replaced with the player's bonus.
                BonusCost = PlayerData.Status.GetPartyCostBonus();
            }
            else
            {
                // マスタデータの設定を適用する
                LimitCost = maxCost;
                // A fixed limit from master data gets no bonus, so with a setting of 40 the cap is
                // exactly 40.
                BonusCost = 0;
            }
        }
    }

    /// <summary>
    /// 限定コスト
    /// </summary>
    public int LimitCost { get; private set; }

    /// <summary>
    /// ボーナスコスト
    /// </summary>
    public int BonusCost { get; private set; }

    /// <summary>
    /// 現在編集中の _Party_ 情報
    /// </summary>
    public Data.Player.PvpParty Party { get; private set; }
}  
