/*
 * Main menu screen. Init shows or hides the benefit and friend-invite entries according to master
 * settings, then registers the back handler. Each button callback plays a sound and passes a scene
 * name to SceneManager.ChangeScene, sometimes with a fresh context for the target scene.
 */
using UnityEngine;

public class MenuScene : MonoBehaviour
	, IScene
{
    #region IScene

    public System.Collections.IEnumerator Init()
    {
        SetApplyingMode();

        CommonUI.BackButton.AddCallback(OnTapBack);

        yield break;
    }
    void SetApplyingMode()
    {
        // A setting value of exactly "1" hides the matching menu entry, because the flag is
        // negated below; any other value, such as "0", leaves the entry shown.
        bool benefitMode=MasterData.Get<Data.Gen.MstSettingParams>("MENU_BTN_PRESENT").sp_value=="1";
        bool friendInviteMode=MasterData.Get<Data.Gen.MstSettingParams>("MENU_BTN_INVITE").sp_value=="1";
        benefitMenu.SetActive(!benefitMode);
        friendInviteMenu.SetActive(!friendInviteMode);
        // Re-lays out the grid after the two entries change visibility, so the remaining buttons
        // are placed according to the new state.
        grid.Reposition();
    }

    public System.Collections.IEnumerator Unload()
    {
        yield break;
    }

    public System.Collections.IEnumerator Dispose()
    {
        yield break;
    }

    GameObject IScene.gameObject { get { return gameObject; } }

    #endregion

    #region ButtonCallback

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);

        SceneManager.ChangeScene("MypageScene",new MypageSceneContext());
    }

    public void OnTapMessageBox()
    {
        SoundManager.Play(SoundID.SE_0002);

        MessageBoxSceneContext context = new MessageBoxSceneContext();

        // The message box scene calls this when it is closed, so closing it brings the player back
        // to this menu.
        context.onClose = () =>
        {
            SceneManager.ChangeScene("MenuScene");
        };

        SceneManager.ChangeScene("MessageBoxScene", context);
    }

    public void OnTapUserInfo()
    {
        SoundManager.Play(SoundID.SE_0002);

        SceneManager.ChangeScene("UserInfoScene",new UserInfoSceneContext());
    }

    public void OnTapBenefit()
    {
        SoundManager.Play(SoundID.SE_0002);

        SceneManager.ChangeScene("BenefitScene");
    }

    public void OnTapFriendInvite()
    {
        SoundManager.Play(SoundID.SE_0002);

        SceneManager.ChangeScene("FriendInviteScene",new FriendInviteSceneContext());
    }

    public void OnTapTitle()
    {
        SoundManager.Play(SoundID.SE_0002);

        SceneManager.ChangeScene("TitleScene");
        // Turns off the shared header and footer when the title scene is requested.
        MessageBoxScene.SetActiveHeaderFooter(false);
    }

    public void OnTapHelp()
    {
        SoundManager.Play(SoundID.SE_0002);

        SceneManager.ChangeScene("HelpMenuScene");
    }

    public void OnTapOption()
    {
        SoundManager.Play(SoundID.SE_0002);

        SceneManager.ChangeScene("OptionMenuScene");
    }

    #endregion

	#region Prodduction

    [SerializeField]
    GameObject benefitMenu;

    [SerializeField]
    GameObject friendInviteMenu;

    [SerializeField]
    UIGrid grid;
    #endregion
}
