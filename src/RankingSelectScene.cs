/*
 * Lists rankings in two tabs, current and past, and opens the chosen one. Init clones the present
 * list view into a second view for past results, fills both, and shows the present tab. Tapping a
 * banner either shows a hidden-ranking message or changes to RankingPvpScene or RankingScene with
 * a new context. fromPVP is carried into that context and decides where Back leads and whether
 * Dispose swaps the lobby header back to the normal header.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using Data.Gen;

public class RankingSelectScene : MonoBehaviour, IScene, IScene<RankingSelectSceneContext>
{
	RankingSelectSceneContext mContext;
	[SerializeField] RankingSelectBannerListView listView;
	RankingSelectBannerListView resultView;
	[SerializeField] UISprite presentTab;
	[SerializeField] UISprite resultTab;

	[SerializeField] GameObject messageDialogPrefab;
	[SerializeField] string hideCaption;
	[SerializeField] [Multiline] string hideMessage;
	[SerializeField] string hideButtonName;

	public const int VIEWMODE_PRESENT = 0;
	public const int VIEWMODE_RESULT = 1;

	int viewMode;

	public RankingSelectSceneContext Context { get { return mContext; } }

	public void SetContext(RankingSelectSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		// The clone is made before listView.Init adds banners, so the result view starts without
		// the present view's children. It sits at the same position, so switching tabs only
		// toggles which view is active.
		resultView = NGUITools.AddChild(listView.transform.parent.gameObject, listView.gameObject).GetComponent<RankingSelectBannerListView>();
		resultView.transform.localPosition = listView.transform.localPosition;

		resultView.Init(this, VIEWMODE_RESULT);
		listView.Init(this, VIEWMODE_PRESENT);

		SetViewMode(VIEWMODE_PRESENT);

		CommonUI.BackButton.AddCallback(OnTapBack);

		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		if (mContext.fromPVP) {
            CommonUI.Instance.Header.gameObject.SetActive(true);
            CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
        }
		mContext.assets.Dispose();
		yield break;
	}

	public void OnTapBack()
	{
        SoundManager.Play(SoundID.SE_0003);
		GoBack();
	}

	public void GoBack() {
        if (!mContext.fromPVP) {
            SceneManager.ChangeScene("RecordMenuScene");
            return;
        }
        SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext());
	}

	public void OnTapBanner(string id, string lastId, int type, bool isPvp, bool isOpen)
	{
		if (!isOpen)
		{
			var dialog = CommonUI.OpenDialog(messageDialogPrefab).GetComponent<MessageDialog>();
			dialog.SetMessage(hideCaption, hideMessage);
			dialog.AddButton(hideButtonName, null, "bule");
		}
		else if (isPvp)
		{
			var context = new RankingPvpSceneContext();
			context.id = id;
			// Rankings without a stored lastId reach the next scene with an empty string.
			context.lastId = lastId ?? string.Empty;
            context.fromPVP = mContext.fromPVP;
            SceneManager.ChangeScene<RankingPvpSceneContext>("RankingPvpScene", context);
		}
		else
		{
			var context = new RankingSceneContext();
			context.id = id;
			context.lastId = lastId ?? string.Empty;
			context.type = type;
            context.fromPVP = mContext.fromPVP;
			SceneManager.ChangeScene<RankingSceneContext>("RankingScene", context);
		}
	}

	void SetViewMode(int mode)
	{
		listView.gameObject.SetActive(mode == VIEWMODE_PRESENT);
		resultView.gameObject.SetActive(mode == VIEWMODE_RESULT);

		SetSelectedTab(presentTab, mode == VIEWMODE_PRESENT);
		SetSelectedTab(resultTab, mode == VIEWMODE_RESULT);

		viewMode = mode;
	}

	public void OnClickCurrentTab()
	{
		SoundManager.Play(SoundID.SE_0015);
		// The tab sound plays even when the tab is already selected; only the switch is skipped.
		if (viewMode == VIEWMODE_PRESENT)
		{
			return;
		}
		SetViewMode(VIEWMODE_PRESENT);
	}

	public void OnClickResultTab()
	{
		SoundManager.Play(SoundID.SE_0015);
		if (viewMode == VIEWMODE_RESULT)
		{
			return;
		}
		SetViewMode(VIEWMODE_RESULT);
	}

	static void SetSelectedTab(UISprite sprite, bool b)
	{
		sprite.spriteName = !b ? "presentbox_tab" : "presentbox_tab_on";
	}

	public static string GetBannerFullPath(string name, bool isStart, bool isEnd = false)
	{
		string path = name;
		if (isEnd)
		{
			path += "_after";
		}
		else if (!isStart)
		{
			path += "_before";
		}
		return "Ranking/" + path;
	}

	GameObject IScene.gameObject { get { return gameObject; } }
}
