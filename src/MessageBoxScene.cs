/*
 * Notice-list scene driven through IScene. Init hides the shared header and footer, initialises
 * the list view and registers the back button. Dispose restores the header and footer and disposes
 * the context's assets. Back either returns to MypageScene or runs the context's onClose callback.
 * Tapping a banner opens its detail page in a web view.
 */
using UnityEngine;
using System.Collections;
using Data;
using WebAPI;

/// <summary>
/// お知らせ画面
/// </summary>
public class MessageBoxScene : MonoBehaviour, IScene<MessageBoxSceneContext> {
	public MessageBoxSceneContext Context { get { return mContext; } }

	public void SetContext(MessageBoxSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		SetActiveHeaderFooter(false);
		listView.Init(this);
		CommonUI.BackButton.AddCallback(this.OnTapBack, true);

		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		SetActiveHeaderFooter(true);
		mContext.assets.Dispose();

		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play (SoundID.SE_0003,false, 2);

		if(mContext.onClose == null)
		{
			//デフォルト
			SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
		}
		else
		{
			//コールバック
			mContext.onClose();
		}
	}

	public void OnTapBanner(string id)
	{
		SoundManager.Play (SoundID.SE_0006,false, 2);

		// id must be a key of information_list. detail_url is relative and is joined onto the
		// storage server path.
		var data = Context.getInformationListResponse.information_list[id];
		var url = WebAPIConf.StorageServerPath + data.detail_url;

		WebViewScene.Open(url);
	}

	[SerializeField]
	MessageBoxListView listView;

	MessageBoxSceneContext mContext = null;

	#region スタティックメソッド
	public static void SetActiveHeaderFooter(bool b) 
	{
		if( CommonUI.Instance == null )	return;
		CommonUI.Instance.Header.gameObject.SetActive(b);
		CommonUI.Instance.Footer.gameObject.SetActive(b);
	}
	#endregion
}
