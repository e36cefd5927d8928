using System.Text.RegularExpressions;
using Data.Gen;

/// <summary>
/// ガシャ提供キャラ一覧: the page of the storage server that lists the cards a gasha gives,
/// shown in the web view. The setting GASHA_PRIZE_LIST gives its path, where %id stands for the
/// gasha's screen id.
/// </summary>
public static class GashaPrizeListScene
{
	public static void Open(Gasha.GashaData gasha)
	{
		var path = MasterData.Get<MstSettingParams>("GASHA_PRIZE_LIST").sp_value;
		path = Regex.Replace(path, @"\%id", gasha.ScreenID);
		WebViewScene.Open(WebAPI.WebAPIConf.StorageServerPath + path);
	}
}
