/*
 * Shows tournament rewards in a web view, with one tab per active league. Open(int) fetches
 * ranking data behind a loading indicator. Open(response) finds or loads an additive scene, sets
 * up its atlases and opens its Window child as a dialog. SetDisplay builds the tabs and selects a
 * default one. Each tab change loads a settings-defined page URL into a WebViewObject that is
 * attached to the dialog on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using WebAPI.Gen;
using Data.Gen;

/// <summary>
/// 大会報酬一覧表示
/// </summary>
public class PvpRewardDialog : MonoBehaviour
{
	[SerializeField]
	UIGrid TabsGrid;
	[SerializeField]
	UIButton TabButtonPrefab;
	[SerializeField]
	UIWidget View;

	[SerializeField]
	UIButton CloseButton;

	GameObject dialog;
	Dictionary<UIButton, int> tabTable;
	readonly string tabNameFormat = "pvp_tabbtn_{0:00}";
	readonly string tabNameOnSuffix = "_on";
	UIButton activeTab;
	/// <summary>
	/// A tab's index picks the setting key: index 0 maps to the _E key and index 4 maps to the _A
	/// key.
	/// </summary>
	readonly string[] filePathSettings = { "PVP_REWARD_INFO_PAGE_URL_E", "PVP_REWARD_INFO_PAGE_URL_D", "PVP_REWARD_INFO_PAGE_URL_C", "PVP_REWARD_INFO_PAGE_URL_B", "PVP_REWARD_INFO_PAGE_URL_A" };

	public static void Open(int pvpid)
	{
		// Finally disposes the indicator both when the call succeeds and when it fails.
		var indicator = CommonUI.ShowLoadingIndicator();
		var api = new GetPvpRankingData(pvpid);

		api.Call();
        api.ToObservable()
			.Finally(indicator.Dispose)
            .Subscribe (
				result => Open(result),
				ex => SceneManager.ErrorHandler(ex)
			);
	}

	public static void Open(GetPvpRankingData.GetPvpRankingDataResponse rankingData)
	{
        string sceneName = "PvpRewardDialogScene";
        string prefabName = "Window";
		var modal = CommonUI.UILock();
        // The scene root is reused if it is already present. Otherwise the scene loads additively,
        // and EveryUpdate polls each frame until the load is done before finding the root again.
        Observable.Return(GameObject.Find(sceneName))
            .SelectMany(x => {
                // ない場合はロード
                if (x != null)
                {
                    return Observable.Return(x);
                }
                else
                {
                    AsyncOperation async = Application.LoadLevelAdditiveAsync(sceneName);
                    return Observable.EveryUpdate()
                        .SkipWhile(_ => !async.isDone)
                        .Take(1)
                        .Select(_ => GameObject.Find(sceneName));
                }
            })
            .SelectMany(scene => {
                return AtlasController
                    .SetupAtlases(scene.transform)
                    .Select(_ => scene);
            })
			.Finally(modal.Dispose)
            .Subscribe(
				scene =>
				{
					var window = scene.transform.Find(prefabName);
					var dialog = CommonUI.OpenDialog(window.gameObject);
					var self = dialog.GetComponentInChildren<PvpRewardDialog>();
					self.dialog = dialog;
					self.SetDisplay(rankingData);
				},
				ex => SceneManager.ErrorHandler(ex)
                );
	}

	void SetDisplay(GetPvpRankingData.GetPvpRankingDataResponse rankingData)
	{
		UIButton defaultTab = null;
		// Keys are sorted numerically, and inactive leagues are dropped before they are indexed.
		// For example, keys "3", "1" and "2" with "2" inactive give the order 1 then 3, with
		// indexes 0 and 1. That yields the sprites pvp_tabbtn_01 and pvp_tabbtn_02 and the _E and
		// _D URL settings. The league with affiliation 1 becomes the default tab; if there is
		// none, the first tab is the default.
		tabTable = 
			rankingData.league_list.Keys
				.OrderBy(x => int.Parse(x))
				.Where(x => rankingData.league_list[x].active == 1)
				.Select((key, index) => new { key = key, index = index })
				.Select(x =>
				{
					var league = rankingData.league_list[x.key];
					var go = NGUITools.AddChild(TabsGrid.gameObject, TabButtonPrefab.gameObject);
					var tab = go.GetComponent<UIButton>();
					tab.gameObject.SetActive(true);
					tab.name = string.Format("Tab_{0:00}", x.index);
					tab.normalSprite = string.Format(tabNameFormat, x.index + 1);
					tab.pressedSprite = tab.normalSprite + tabNameOnSuffix;
					EventDelegate.Set(tab.onClick, () => OnTapTab(tab));
					if(league.affiliation == 1) {
						defaultTab = tab;
					}
					return new { tab = tab, index = x.index };
				})
				.ToDictionary(x => x.tab, x => x.index);
		TabsGrid.Reposition();

		if(defaultTab == null) {
			defaultTab = tabTable.Keys.FirstOrDefault();
		}
		// The first selection runs one frame later, after Reposition has been called.
		Observable.Return(Unit.Default)
			.DelayFrame(1)
			.Subscribe(_ => ChangeActiveTab(defaultTab));

		// 閉じるボタン
		EventDelegate.Set(CloseButton.onClick, OnTapClose);
	}

	void ChangeActiveTab(UIButton tab)
	{
		// The previous tab gets its collider and normal sprite back. The new tab's collider is
		// turned off so it can't be tapped again while it is active.
		if(activeTab != null && activeTab != tab)
		{
			activeTab.GetComponent<Collider>().enabled = true;
			activeTab.tweenTarget.GetComponent<UISprite>().spriteName = activeTab.normalSprite;
		}
		activeTab = tab;
		tab.GetComponent<Collider>().enabled = false;
		tab.tweenTarget.GetComponent<UISprite>().spriteName = tab.pressedSprite;
		// The query string is a random integer from 10000 to 99998, so each selection requests a
		// different URL.
		string fileUrl = string.Format("{0}/{1}?{2}", WebAPI.WebAPIConf.StorageServerPath, MasterData.Get<MstPvPSettingParam>(filePathSettings[tabTable[tab]]).mpsp_value, UnityEngine.Random.Range(10000, 99999));
		LoadURL(fileUrl);
	}

	void LoadURL(string url)
	{
		Debug.Log("loadURL(" + url + ")");
		var root = NGUITools.FindInParents<UIRoot>(dialog);
		// The margins convert View's placement from UI units to screen pixels. For example, with
		// manualHeight 960, View.height 600, y 20 and Screen.height 1920, offset is 180 and scale
		// is 2, which gives top 320 and bottom 400. With Screen.width 1080 and View.width 400,
		// side is 140.
		var offset = ((float)root.manualHeight - (float)View.height) / 2f;
		var scale = (float)Screen.height / (float)root.manualHeight;
		Debug.Log("(" + root.manualWidth + ", " + root.manualHeight + ")");
		var top = (int)((offset - View.transform.localPosition.y) * scale);
		var bottom = (int)((offset + View.transform.localPosition.y) * scale);
		var side = (int)((Screen.width - View.width * scale) / 2);

		Debug.Log("top : " + top + ", bottom : " + bottom);
		Debug.Log("side : " + side);
		WebViewObject webViewObject = dialog.GetComponent<WebViewObject>();
		// Margins and visibility are set only when the component is first added; later tab changes
		// just load a new URL into the same web view.
		if(webViewObject == null)
		{
			webViewObject = dialog.AddComponent<WebViewObject>() as WebViewObject;

			webViewObject.Init(Callback);
			webViewObject.SetVisibility(true);
			webViewObject.SetMargins(side, top, side, bottom);
		}
		webViewObject.LoadURL(url);
	}

	void Callback(string msg)
	{
	}

	void OnTapClose()
	{
		SoundManager.Play(SoundID.SE_0003);
		Destroy(dialog);
	}

	void OnTapTab(UIButton tab)
	{
		SoundManager.Play(SoundID.SE_0002);
		ChangeActiveTab(tab);
	}
}
