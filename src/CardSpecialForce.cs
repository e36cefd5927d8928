/*
 * Fetches a list of per-card entries from a web API and stores it in a static list, which Get then
 * filters by card ID. Init returns a cold observable: the API call happens only when it is
 * subscribed, and each subscription calls again and replaces the list. Get depends on Init having
 * completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using WebAPI.Gen;

public class CardSpecialForce
{
    public class CardSpecialForceData
    {
        public string cardID;
        public int    itemID;
        public int    forceType;
        public int    forceParam;
        public DateTime startDate;
        public DateTime endDate;
    }

    static List<CardSpecialForceData> mDataList;

    public static IObservable<UniRx.Unit> Init()
    {
        // Defer puts off building and calling the API until subscription.
        return Observable.Defer(() =>
            {
                var api = new GetSpecialCardList();
                api.Call();
                return api.ToObservable();
            })
            .Do(result =>
            {
                // Each entry's value becomes one record, with the card ID converted to a string so
                // that Get can match on it.
                mDataList = result.card_list.Select(x => new CardSpecialForceData()
                    {
                        cardID     = x.Value.mt_card_id.ToString(),
                        itemID     = x.Value.item_id,
                        forceType  = x.Value.force_type,
                        forceParam = x.Value.force_param,
                        startDate  = x.Value.startdate,
                        endDate    = x.Value.enddate
                    }).ToList();
            })
            .Select(_ => Unit.Default);
    }

    /// <summary>
    /// カードIDを指定して特訓情報を取得する
    /// </summary>
    public static IEnumerable<CardSpecialForceData> Get(string cardID)
    {
        // Throws while mDataList is still null, that is, before Init has completed. The filter is
        // evaluated lazily, against the list held at the time of this call.
        return mDataList.Where(x => x.cardID == cardID);
    }
}
