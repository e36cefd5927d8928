/*
 * Profile screen. UserInfoSceneContext.PreLoad fetches the profile before the scene runs, and Init
 * fills the name, player ID, birthday and stone counts from that profile and from PlayerData.
 * Renaming first cleans the typed name and checks that it is not empty. It then sends the name to
 * the server under a UI lock. Rejected names and success each get a dialog, and other errors go to
 * SceneManager.ErrorHandler.
 */
using System;
using System.Collections;
using WebAPI.Gen;
using UnityEngine;
using UniRx;


public class UserInfoSceneContext : ISceneContext
{
	/// <summary>
	/// Set only by PreLoad. Init reads api.result, so PreLoad must finish without error first.
	/// </summary>
	public WebAPI.Gen.GetProfile api { get;private set;}
	public IEnumerator PreLoad()
	{
		api=new WebAPI.Gen.GetProfile();
		api.Call();
		while(!api.isDone) yield return null;
		if(api.error!=null) throw api.error;
	}
}


public class UserInfoScene : MonoBehaviour, IScene, IScene<UserInfoSceneContext>
{
    public UIInput UserNameInput;
    public UILabel UserID;
    public UILabel Birthday;
    public UILabel StoneTotal;
    public UILabel StoneFree;
    public UILabel StoneCharge;
    public GameObject MessageDialogPrefab;

    /// <summary>
    /// Maximum number of characters that ApplyNameRule keeps.
    /// </summary>
    static readonly int NameLengthLimit = 8;

    private static readonly string MessageNameEmpty = "名前が正しく入力されていません。\n[ff0000]※2文字以上8文字以内で入力[-]";
    private static readonly string MessageIncludeNGWord = "不正な文字が含まれています。";

    UserInfoSceneContext mContext;    

    GameObject IScene.gameObject { get { return gameObject; } }

    public void SetContext(UserInfoSceneContext context)
    {
        mContext=context;
    }
    public IEnumerator Init()
    {
        UserNameInput.value = PlayerData.Status.Name;
        UserID.text = PlayerData.PlayerId;

        
        // An empty or missing birthday hides the label instead of showing a blank date.
        if (string.IsNullOrEmpty(mContext.api.result.birthday))
        {
            Birthday.gameObject.SetActive(false);
        }
        else
        {
            Birthday.gameObject.SetActive(true);
            // Expects a year-month-day string split on '-', which needs at least three parts. For
            // example, "2000-01-02" becomes 2000年01月02日.
            var bdayArray = mContext.api.result.birthday.Split('-');
            Birthday.text = string.Format("{0}年{1}月{2}日", bdayArray[0], bdayArray[1], bdayArray[2]);
        }

		StoneTotal.text = string.Format("{0}", PlayerData.Status.Stones);
		StoneFree.text = string.Format("{0}", mContext.api.result.free_stones);
		// Charged stones are derived as the total minus the free stones, so 100 total with 30 free
		// shows 70.
		StoneCharge.text = string.Format("{0}", PlayerData.Status.Stones - mContext.api.result.free_stones);
        
        CommonUI.BackButton.AddCallback(OnTapBack);

        yield break;
    }

	public System.Collections.IEnumerator Unload()
	{
		yield break;
	}

	public System.Collections.IEnumerator Dispose()
	{
		yield break;
	}
    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);

        SceneManager.ChangeScene("MenuScene");
    }

    public void OnTapChangeName()
    {
        SoundManager.Play(SoundID.SE_0002);

        // The cleaned name is written back into the input before the check, so the player sees
        // exactly what will be sent.
        UserNameInput.value = ApplyNameRule(UserNameInput.value, NameLengthLimit);

        // Only an empty result is rejected here; other name rules are left to the server and its
        // error codes.
        if (string.IsNullOrEmpty(UserNameInput.value))
        {
            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
            dialog.SetMessage(string.Empty, MessageNameEmpty);
            dialog.AddButton("OK", () =>
            {
                dialog.Close();
            }, "bule");
        }
        else
        {
            ChangeNameRoutine()
                .ToObservable()
                    .Subscribe(
                _ =>
                {
                },
                ex =>
                {
                    SceneManager.ErrorHandler(ex);
                }
            );
        }
    }

    /// <summary>
    /// Cleans a name in this order: NGUI symbols are stripped, line breaks are removed, the text is
    /// cut to limitLength characters, and then it is trimmed. Because trimming comes after cutting,
    /// leading spaces count toward the limit. For example, "  abcdefghij" is cut to "  abcdef" and
    /// then trimmed to "abcdef".
    /// </summary>
    string ApplyNameRule(string name, int limitLength)
    {

        name = NGUIText.StripSymbols(name);
        name = System.Text.RegularExpressions.Regex.Replace(name, @"[\r\n]", string.Empty);

        name = name.Substring(0, Mathf.Min(name.Length, limitLength)); // 文字数制限
        name = name.Trim(); // 空白文字は除外

        return name;
    }

    IEnumerator ChangeNameRoutine()
    {
        // The UI lock is disposed when the routine ends, whether it finishes normally, hits a
        // yield break or throws.
        using (CommonUI.UILock())
        {
            var api = new RegistUserName(UserNameInput.value);
            api.Call();

            while (!api.isDone) yield return null;

            if (api.error != null)
            {
                var codeError = api.error as WebAPI.WebAPIException;

                if (codeError != null)
                {
                    switch (codeError.ErrorCode)
                    {
                        // Code 90101 shows the invalid-character message, while 90102 and 90103
                        // show the name message. Each of these ends the routine without
                        // rethrowing.
                        case 90101:
                        {
                            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
                            dialog.SetMessage(string.Empty, MessageIncludeNGWord);
                            dialog.AddButton("OK", () =>
                            {
                                dialog.Close();
                            }, "bule");
                            yield break;
                        }
                        case 90102:
                        case 90103:
                        {
                            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
                            dialog.SetMessage(string.Empty, MessageNameEmpty);
                            dialog.AddButton("OK", () =>
                            {
                                dialog.Close();
                            }, "bule");
                            yield break;
                        }
                    }
                }

                // Errors not handled above, including those that are not a WebAPIException, are
                // rethrown to the Subscribe error handler in OnTapChangeName.
                throw api.error;
            }
            else
            {
                MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
                dialog.SetMessage(string.Empty, "名前を変更しました。");
                dialog.AddButton("OK", () =>
                {
                    dialog.Close();
                }, "bule");
            }

            // Reached only on success, because every error path leaves the routine earlier. The
            // local name takes the player_name returned by the server rather than the input text.
            PlayerData.Status.Name = api.result.player_name;
        }
    }
}
