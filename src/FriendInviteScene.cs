using UnityEngine;
using System.Collections;
using WebAPI.Gen;

public class FriendInviteScene : MonoBehaviour, IScene, IScene<FriendInviteSceneContext>
{
    [SerializeField]
    FriendInviteMessageDialog dialogPrefab;
    [SerializeField]
    private UILabel idLabel;
    [SerializeField]
    private UILabel messageLabel;
    [SerializeField]
    UIButton okButton;

    [SerializeField]
    private UILabel inviteNumLabel;

    [SerializeField]
    private MessageDialog MessageDialogPrefab;

    private static readonly string FORMAT_INVITE_NUM = "[F9F16D]$num[-]/$max";

    private FriendInviteSceneContext mContext;

    public FriendInviteSceneContext Context { get { return mContext; } }

    FriendInviteMessageDialog dialog;

    GameObject IScene.gameObject { get { return gameObject; } }

    public void SetContext(FriendInviteSceneContext context)
    {
        mContext = context;
    }

    public IEnumerator Init()
    {
        idLabel.text = mContext.getInviteStatusResponse.player_auth_code;
        messageLabel.text = GetMessage();
        SetInveiteNum(mContext.getInviteStatusResponse.invited_count);

        CommonUI.BackButton.AddCallback(OnTapBack);

        yield break;
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    public IEnumerator Dispose()
    {
        yield break;
    }

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);

        GoBack();
    }

    public void GoBack()
    {
        SceneManager.ChangeScene("MenuScene");
    }

    public void OnInvite()
    {
        SoundManager.Play(SoundID.SE_0006);

        string link = MasterData.Get<Data.Gen.MstSettingParams>("INV_URL").sp_value;

        link = link + "?" + PlayerData.PlayerId;

        Application.OpenURL(link);
    }


    public void OnIdCopy()
    {
        SoundManager.Play(SoundID.SE_0002);

        ClipboardPlugin.Copy(mContext.getInviteStatusResponse.player_auth_code);

        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        dialog.SetMessage(string.Empty, "コピーしました。");
        dialog.AddButton("OK", () =>
        {
            dialog.Close();

        }, "bule");

    }

    public void OnMessageCopy()
    {
        if (string.IsNullOrEmpty(messageLabel.text))
        {
            return;
        }
        SoundManager.Play(SoundID.SE_0002);

        ClipboardPlugin.Copy(messageLabel.text);

        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
        dialog.SetMessage(string.Empty, "コピーしました。");
        dialog.AddButton("OK", () =>
        {
            dialog.Close();
        }, "bule");
    }

    void SetInveiteNum(int num)
    {
        
        inviteNumLabel.text = FORMAT_INVITE_NUM;

        inviteNumLabel.text = System.Text.RegularExpressions.Regex.Replace(
            inviteNumLabel.text,
            "\\$max",
            MasterData.Get<Data.Gen.MstSettingParams>("FRIEND_INVITE_MAX_LIMIT_COUNT").sp_value
            );
        inviteNumLabel.text = System.Text.RegularExpressions.Regex.Replace(
            inviteNumLabel.text,
            "\\$num",
            num.ToString()
            );
       
    }


    public static void SetEnabledButton(UIButton button, bool b)
    {
        button.GetComponent<UIWidget>().color = b ? Color.white : button.disabledColor;
        button.isEnabled = b;

        foreach (UIWidget widget in button.GetComponentsInChildren<UIWidget>(true))
        {
            widget.color = b ? Color.white : button.disabledColor;
        }
    }

    public static string GetMessage()
    {
        string message = string.Empty;

        #if UNITY_IOS
            message = "FRIEND_INVITE_IOS";
        #elif UNITY_ANDROID
            message = "FRIEND_INVITE_ANDROID";
        #endif

        message = MasterData.Get<Data.Gen.MstSettingParams>(message).sp_value;

        message = System.Text.RegularExpressions.Regex.Replace(message, "\\%PLAYERID\\%", PlayerData.PlayerId);

        message = System.Text.RegularExpressions.Regex.Replace(message, "\\[\\[N\\]\\]", "\n");
       

        return message;
    }
}
