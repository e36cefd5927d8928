using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using WebAPI;
using WebAPI.Gen;

/// <summary>
/// ガシャシーンコンテキスト
/// </summary>
public class GashaSceneContext : ISceneContext
{
	/// <summary>ガシャID</summary>
	public string gashaID { get; set; }

	/// <summary>リセットキー</summary>
	public List<string> resetKeys { get; private set; }

	/// <summary>ガシャ表示のリスト</summary>
	public List<Gasha.GashaData> GashaList { get; private set; }

	/// <summary>アセットローダー</summary>
	public AssetLoader assets { get; private set; }

	public IEnumerator PreLoad()
	{
		WebAPI.Gen.GetGashaList gacha = new WebAPI.Gen.GetGashaList();

		// 利用可能な期間ボックスを未取得の場合は取得が必要
		// APIがエラーを返した場合は、次回シーン遷移時に再度取得する
		bool requireGetGashaAPI = this.GashaList != null && UniLinq.Enumerable.Any(this.GashaList, (Gasha.GashaData x) => x.BoxCount == 0 && x.IsEnableBoxReset);
		// A null or empty list always forces a fetch; a non-empty list is refetched only when a
		// box-reset draw has a BoxCount of 0.
		if ((this.GashaList == null) || (this.GashaList.Count <= 0))
		{
			requireGetGashaAPI = true;
		}
		if (requireGetGashaAPI)
		{
			gacha.Call();
			while (!gacha.isDone)
			{
				yield return null;
			}
			if (gacha.error != null)
			{
				throw gacha.error;
			}

			// Entries are sorted by DisplayOrder, ascending, so the order of the response
			// dictionary does not matter.
			this.GashaList = UniLinq.Enumerable.ToList<Gasha.GashaData>(
				UniLinq.Enumerable.OrderBy<Gasha.GashaData, int>(
					UniLinq.Enumerable.Select<KeyValuePair<string, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList>, Gasha.GashaData>(
						gacha.result.gasha_list, (KeyValuePair<string, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList> x) => Gasha.GashaData.FromAPIResponse(x.Key, x.Value)),
					(Gasha.GashaData x) => x.DisplayOrder));
		}

		// リセットする期間BOXが複数ある場合は、リセットキーに複数指定しておく
		WebAPI.Gen.ResetBoxGasha reset;
		this.resetKeys = new List<string>();
		foreach (var item in this.GashaList)
		{
			if (item.IsEnableBoxReset)
			{
				// The reset is keyed on the GashaID of the first button. First throws if a draw
				// has no buttons.
				string first = UniLinq.Enumerable.First<Gasha.GashaButtonData>(item.Buttons).GashaID;
				reset = new WebAPI.Gen.ResetBoxGasha(int.Parse(first));
				reset.Call();
				while (!reset.isDone)
				{
					yield return null;
				}
				if (reset.error == null)
				{
					// A key is added only for a successful reset, so failed resets add nothing
					// and resetKeys follows the list order.
					this.resetKeys.Add(reset.result.reset_key);
				}
			}
		}

		// アイテムリスト更新
		var getInfo = PlayerDataManager.GetInfo(PlayerDataManager.InfoKey.Item).ToLazyTask();
		yield return getInfo.Start();
		if (getInfo.Exception != null)
		{
			throw getInfo.Exception;
		}

		// Load Assets
		// The images that GashaView, GashaButton and the scene take from the loader: each path
		// is queued once even when several draws share it.
		this.assets = new AssetLoader();
		foreach (var item2 in this.GashaList)
		{
			this.assets.Add(item2.TitleImage, item2.BackgroundBaseImage);
			this.assets.Add(item2.BackgroundImages);
			// ガシャボタン
			foreach (var button in item2.Buttons)
			{
				this.assets.Add(button.ButtonImage, button.ButtonOnImage, button.GetCostIcon());
			}
		}

		this.assets.Load();
		while (!this.assets.isDone)
		{
			yield return null;
		}
		if (this.assets.error != null)
		{
			// On error the scene still opens, without the images that did not arrive.
			Debug.LogError("Download Failed!");
		}
		yield break;
	}
}
