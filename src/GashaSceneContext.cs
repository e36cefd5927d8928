using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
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
		gacha.onResponse = delegate (WebAPI.Gen.GetGashaList.GetGashaListResponse res)
		{
			if (res.result != null)
			{
				// Entries are sorted by DisplayOrder, ascending, so the order of the response
				// dictionary does not matter. A response with a null result leaves the previous
				// list unchanged.
				this.GashaList = UniLinq.Enumerable.ToList<Gasha.GashaData>(
					UniLinq.Enumerable.OrderBy<Gasha.GashaData, int>(
						UniLinq.Enumerable.Select<KeyValuePair<string, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList>, Gasha.GashaData>(
							res.result.gasha_list, (KeyValuePair<string, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList> x) => Gasha.GashaData.FromAPIResponse(x.Key, x.Value)),
						(Gasha.GashaData x) => x.DisplayOrder));
			}
		};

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
			yield return gacha.Run(null, null, null);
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
				reset = new WebAPI.Gen.ResetBoxGasha(first, null);
				reset.onResponse = delegate (WebAPI.Gen.ResetBoxGasha.ResetBoxGashaResponse res)
				{
					if (res.result != null)
					{
						// A key is added only for a successful reset, so failed resets add nothing
						// and resetKeys follows the list order.
						this.resetKeys.Add(res.result.reset_key);
					}
				};
				yield return reset.Run(null, null, null);
			}
		}

		// アイテムリスト更新
		yield return base.UpdateItemListWithCheckArousal();

		// Load Assets
		this.assets = new AssetLoader(UnityUtil.GetCachedTransform());
		List<string> cachedAssets = new List<string>();

		// ガシャロゴ
		foreach (var item2 in this.GashaList)
		{
			// cachedAssets is shared by logos, frames and plates, so each path is queued only once
			// across all draws.
			if (cachedAssets.Contains(item2.BannerLogoPath) == false)
			{
				cachedAssets.Add(item2.BannerLogoPath);
				AssetLoader.AssetLoaderItem loader = this.assets.Add<Texture2D>(item2.BannerLogoPath, AssetDataMng.URLKind.APPLICATION);
				loader.onLoadedAsset = delegate (AssetLoader.AssetLoaderItem a, Texture2D l)
				{
					item2.BannerLogo = l;
					item2.IsLoadedBannerLogo = true;
				};
			}
			// ガシャボタン
			foreach (var button in item2.Buttons)
			{
				if (cachedAssets.Contains(button.FrameImagePath) == false)
				{
					cachedAssets.Add(button.FrameImagePath);
					AssetLoader.AssetLoaderItem loader = this.assets.Add<Texture2D>(button.FrameImagePath, AssetDataMng.URLKind.APPLICATION);
					loader.onLoadedAsset = delegate (AssetLoader.AssetLoaderItem a, Texture2D l)
					{
						// Matching on the asset path gives the texture to every button in this
						// draw that uses the same frame image.
						foreach (var button2 in item2.Buttons)
						{
							if (button2.FrameImagePath == a.AssetPath)
							{
								button2.FrameImageData = l;
								button2.IsLoadedFrame = true;
							}
						}
					};
				}
				if (cachedAssets.Contains(button.PlateImagePath) == false)
				{
					cachedAssets.Add(button.PlateImagePath);
					AssetLoader.AssetLoaderItem loader = this.assets.Add<Texture2D>(button.PlateImagePath, AssetDataMng.URLKind.APPLICATION);
					loader.onLoadedAsset = delegate (AssetLoader.AssetLoaderItem a, Texture2D l)
					{
						foreach (var button3 in item2.Buttons)
						{
							if (button3.PlateImagePath == a.AssetPath)
							{
								button3.PlateImageData = l;
								button3.IsLoadedPlate = true;
							}
						}
					};
				}
			}
		}

		// Errors are checked only after the progress reaches 1.
		while (this.assets.progress < 1f)
		{
			yield return this.yieldWaitForEndOfFrame;
		}
		if (this.assets.hasError)
		{
			DebugUtil.LogError("Download Failed!");
			// On error, the events are never dispatched, so the loaded flags stay false.
			yield break;
		}
		// Dispatch happens only after every load has finished, so all callbacks run together.
		this.assets.dispatchEvent = true;
		this.assets.dispatchAll();
		yield break;
	}
}
