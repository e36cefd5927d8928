/*
 * Loads what GashaGetCardListScene needs before it opens. It refetches the gasha list to find the
 * gasha that owns gashaID, wraps each drawn card from getList, and preloads every icon and button
 * image through one AssetLoader, rethrowing any API or load error. getList and gashaID must be set
 * by the caller before PreLoad runs.
 */
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using WebAPI.Gen;
using ExecGashaResponse = WebAPI.Gen.ExecGasha.ExecGashaResponse;

public class GashaGetCardListSceneContext : ISceneContext
{
    public string gashaID { get; set; }
    public string screenId { get; set; }
    public ExecGasha api { get; set; }
    public List<ExecGashaResponse.GetList> getList { get; set; }

    public Gasha.GashaData gasha { get; private set; }
    public List<GetCardData> cards;
    public AssetLoader assets { get; private set; }

    public IEnumerator PreLoad()
    {
        // ガシャ告知情報
        {
            var getGasha = new GetGashaList();
            getGasha.Call();
            while (!getGasha.isDone)
            {
                yield return null;
            }
            if (getGasha.error != null)
            {
                throw getGasha.error;
            }

            // The first gasha whose buttons include gashaID is chosen, and its dictionary key
            // becomes the screen ID; if none matches, gasha stays null and the scene hides its
            // draw UI.
            gasha = getGasha.result.gasha_list
                .Where(x => x.Value.execButton.Keys.Contains(gashaID))
                .Select(x => Gasha.GashaData.FromAPIResponse(x.Key, x.Value))
                .FirstOrDefault();
        }

        cards = getList.Select(x => new GetCardData(x)).ToList();

        assets = new AssetLoader();
        assets.Add(cards.Select(x => x.GetInfo().GetIconPath()).ToArray());

        // Button images, pressed images and cost icons are queued only when a gasha matched.
        if (gasha != null)
        {
            foreach (var execButton in gasha.Buttons)
            {
                assets.Add(execButton.ButtonImage);
                assets.Add(execButton.ButtonOnImage);
                assets.Add(execButton.GetCostIcon());
            }
        }

        assets.Load();
        while (!assets.isDone)
        {
            yield return null;
        }
        if (assets.error != null)
        {
            throw assets.error;
        }
    }

    /// <summary>
    /// 獲得カードデータ
    /// </summary>
    public class GetCardData
    {
        public GetCardData(ExecGashaResponse.GetList data)
        {
            this.rawData = data;
        }
        public ExecGashaResponse.GetList rawData { get; private set; }
        public global::Data.Gen.MstCardInfo GetInfo()
        {
            return MasterData.Get<global::Data.Gen.MstCardInfo>(rawData.card_id.ToString());
        }
        /// <summary>
        /// Builds a new Card on each call from the raw level, experience and skill values.
        /// </summary>
        public global::Data.Player.Card GetAsCard()
        {
            global::Data.Player.Card card = new global::Data.Player.Card();
            card.CardId = rawData.card_id.ToString();
            card.Level = rawData.card_level;
            card.MaxLevel = rawData.max_level;
            card.Exp = rawData.exp;
            card.SkillLevel = rawData.card_special_skill_level;
            return card;
        }
    }
}
