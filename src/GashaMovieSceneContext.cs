/*
 * Context for GashaMovieScene that performs the draw. PreLoad calls ExecGasha for gashaID,
 * subtracts the cost locally, refreshes player data, orders the drawn cards and loads their images
 * and skill voices. buttonData must be set before PreLoad because the cost type and amount come
 * from it.
 */
using System.Collections;
using System.Collections.Generic;
using Gasha;
using UniLinq;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class GashaMovieSceneContext : ISceneContext
{
    public bool defenseGasha { get; set; }  // ガシャ招集前に影武者ガシャが引けるかどうか
    public string gashaID { get; set; }
    public string screenID { get; set; }
    public GashaButtonData buttonData { get; set; }

    public WebAPI.Gen.ExecGasha api { get; private set; }
    public List<WebAPI.Gen.ExecGasha.ExecGashaResponse.GetList> getList { get; private set; }
    public List<Data.Gen.MstCardInfo> getCards { get; private set; }

    public AssetLoader assets { get; private set; }

    public IEnumerator PreLoad()
    {
        api = new WebAPI.Gen.ExecGasha(int.Parse(gashaID));
        api.Call();
        while (!api.isDone)
        {
            yield return null;
        }
        if (api.error != null)
        {
			// Error code 91302 is handled by showing an end-of-period dialog and waiting for it to
			// close; the dialog's callback switches to GashaScene, and PreLoad then ends with
			// getList and assets left unset.
			if (api.error is WebAPI.WebAPIException && (api.error as WebAPI.WebAPIException).ErrorCode == 91302)
			{
				bool closed = false;
				CommonUI.OpenErrorDialog("開催期間が終了しました。", "OK", () =>
				{
					closed = true;
					GashaSceneContext context = new GashaSceneContext();
					context.gashaID = gashaID;
					SceneManager.ChangeScene("GashaScene", context);
				});
				while (!closed)
				{
					yield return null;
				}
				yield break;
			}
            throw api.error;
        }

        // 消費分を反映
        if (buttonData.CostType == CostType.Stone)
        {
            PlayerData.Status.Stones -= buttonData.CostValue;
        }
        else if (buttonData.CostType == CostType.Medal)
        {
            PlayerData.Status.Medal -= buttonData.CostValue;
        }

        // チュートリアル : ガシャを引く
        TutorialController.Trigger("DrawGasha");

        // 更新
        var keys = new List<PlayerDataManager.InfoKey>();
		keys.Add(PlayerDataManager.InfoKey.Card);
        if (buttonData.CostType == CostType.Item)
        {
            keys.Add(PlayerDataManager.InfoKey.Item);
        }
        var getInfo = PlayerDataManager.GetInfo(keys.ToArray()).ToLazyTask();
        yield return getInfo.Start();
        if (getInfo.Exception != null)
        {
            throw getInfo.Exception;
        }

        // SSRから先に並ぶ
        getList = api.result.get_list.ToList();
        // Orders by mci_rarity descending, then new_flg ascending so NEW (1) comes before existing
        // (2), then serial_no ascending.
        getList.Sort((x, y) =>
        {
            var z = y.card_id;
            int diffRarity = (int)(MasterData.Get<Data.Gen.MstCardInfo>(z.ToString()).mci_rarity
                                - MasterData.Get<Data.Gen.MstCardInfo>(x.card_id.ToString()).mci_rarity);
            if (diffRarity != 0) return diffRarity;

            int diffNew = x.new_flg - y.new_flg;  // new_flg: 1: NEW 2:既存
            if (diffNew != 0) return diffNew;

            return x.serial_no - y.serial_no;
        });

        // 最初の1枚はランダムで出るので、シャッフルしない
        var top = getList[0];
        getList.RemoveAt(0);
        getList.Sort((x, y) => x.serial_no - y.serial_no);
        getList.Insert(0, top);

        getCards = getList.Select(x => MasterData.Get<Data.Gen.MstCardInfo>(x.card_id.ToString())).ToList();
        assets = new AssetLoader();
        assets.Add(getCards.Select(x => x.GetImagePath()).ToArray());
        // Voices are queued only for cards whose first special skill ID is non-zero and whose
        // skill record exists with a voice key.
        assets.Add(getCards
			.Where(x => x.mci_specialskill1_id != 0)
			.Select(x => MasterData.Get<Data.Gen.MstSpecialSkill>(x.mci_specialskill1_id.ToString()))
			.Where(x => x != null && !string.IsNullOrEmpty(x.mss_voice_key))
			.Select(x => x.GetVoicePath())
			.ToArray());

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
}
