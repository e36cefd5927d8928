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
		gacha.ToObservable().Subscribe(delegate (WebAPI.Gen.GetGashaList.GetGashaListResponse res)
		{
			if (res.gasha_list != null)
			{
				// Entries are sorted by DisplayOrder, ascending, so the order of the response
				// dictionary does not matter. A response with a null list leaves the previous
				// list unchanged.
				this.GashaList = UniLinq.Enumerable.ToList<Gasha.GashaData>(
					UniLinq.Enumerable.OrderBy<Gasha.GashaData, int>(
						UniLinq.Enumerable.Select<KeyValuePair<string, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList>, Gasha.GashaData>(
							res.gasha_list, (KeyValuePair<string, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList> x) => Gasha.GashaData.FromAPIResponse(x.Key, x.Value)),
						(Gasha.GashaData x) => x.DisplayOrder));
			}
		}, ex => { });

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
			// With no list at all the screen has nothing to show, so the error ends the load.
			if (gacha.error != null && this.GashaList == null)
			{
				throw gacha.error;
			}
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
				reset.ToObservable().Subscribe(delegate (WebAPI.Gen.ResetBoxGasha.ResetBoxGashaResponse res)
				{
					if (res != null)
					{
						// A key is added only for a successful reset, so failed resets add nothing
						// and resetKeys follows the list order.
						this.resetKeys.Add(res.reset_key);
					}
				}, ex => { });
				reset.Call();
				while (!reset.isDone)
				{
					yield return null;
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
		// Errors are checked only after the progress reaches 1.
		while (this.assets.progress < 1f)
		{
			yield return this.yieldWaitForEndOfFrame;
		}
		if (this.assets.error != null)
		{
			// On error the scene still opens, without the images that did not arrive.
			Debug.LogError("Download Failed!");
			yield break;
		}
		yield break;
	}

	private readonly WaitForEndOfFrame yieldWaitForEndOfFrame = new WaitForEndOfFrame();
}
