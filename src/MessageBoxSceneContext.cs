/*
 * Prepares the message box before it is shown. PreLoad fetches the information list, then loads
 * each distinct banner image. Each step is polled until it is done, and its error is thrown, which
 * ends the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WebAPI.Gen;
using UnityEngine;

public class MessageBoxSceneContext : ISceneContext
{
    public GetInformationList.GetInformationListResponse getInformationListResponse;

    public Action onClose;

    public AssetLoader assets { get; set; }

    public IEnumerator PreLoad()
    {
        var getInformationList = new GetInformationList();
        getInformationList.Call();
        while (!getInformationList.isDone) yield return null;
        if (getInformationList.error != null) throw getInformationList.error;

        getInformationListResponse = getInformationList.result;

        // Assets are keyed by their full storage path, which MessageBoxListColumn rebuilds to look
        // up each texture.
        assets = new AssetLoader();
        assets.Add(GetBannerPaths(getInformationListResponse).ToArray());
        assets.Load();
        while (!assets.isDone) yield return null;
        if (assets.error != null) throw assets.error;
    }

    private List<string> GetBannerPaths(GetInformationList.GetInformationListResponse response)
    {
        // The set drops duplicates, so entries that share one banner_img are loaded only once. An
        // empty list yields no paths.
        var set = new System.Collections.Generic.HashSet<string>();
        foreach (GetInformationList.GetInformationListResponse.InformationList list in response.information_list.Values)
        {
            var path = WebAPI.WebAPIConf.StorageServerPath + list.banner_img;
            set.Add(path);
        }

        var result = new List<string>();
        foreach (string path in set) result.Add(path);
        return result;
    }
}
