/*
 * One banner row in the message box list. Init looks up its entry in the scene's preloaded
 * information list by id, picks a category icon and takes the banner texture that the scene
 * context has already loaded. A click reports the same id back to the scene.
 */
using WebAPI.Gen;
using UnityEngine;

public class MessageBoxListColumn : MonoBehaviour
{
    public const int TYPE_INFORMATION = 1;
    public const int TYPE_EVENT = 2;
    public const int TYPE_UPDATE = 3;
    public const int TYPE_GASHA = 4;
    public const int TYPE_IMPORTANT = 5;
    public const int TYPE_MAINTENANCE = 6;
    public const int TYPE_APOLOGY_ICON = 7;
    public const int TYPE_FUGUAI = 8;


    [SerializeField]
    UITexture background;

    [SerializeField]
    UISprite type;

    MessageBoxScene scene;
    string id;
    GetInformationList.GetInformationListResponse.InformationList list;

    public void Init(MessageBoxScene scene, string id)
    {
        this.scene = scene;
        this.id = id;

        // The id is expected to be a key of information_list; the view passes in only keys it
        // enumerated from that dictionary.
        list = scene.Context.getInformationListResponse.information_list[id];
        type.spriteName = GetTypeSpriteName(list.category);

        // Built the same way as the paths in MessageBoxSceneContext.GetBannerPaths, so this lookup
        // finds the texture that was loaded in PreLoad.
        string path = WebAPI.WebAPIConf.StorageServerPath + list.banner_img;
        background.mainTexture = scene.Context.assets.Get(path) as Texture;
    }

    public void OnClick()
    {
        scene.OnTapBanner(id);
    }

    public static string GetTypeSpriteName(int type)
    {
        if (type == TYPE_INFORMATION) { return "information_icon"; }
        if (type == TYPE_EVENT) { return "event_icon"; }
        if (type == TYPE_UPDATE) { return "update_icon"; }
        if (type == TYPE_GASHA) { return "gasha_list"; }
        if (type == TYPE_IMPORTANT) { return "important_icon"; }
        if (type == TYPE_MAINTENANCE) { return "maintenance_icon"; }
        if (type == TYPE_APOLOGY_ICON) { return "apology_icon"; }
        if (type == TYPE_FUGUAI) { return "fuguai_icon"; }

        // Categories outside 1–8 get an empty sprite name. For example, category 4 maps to
        // "gasha_list".
        return string.Empty;
    }
}
