using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// ガシャ演出シーン: shows the drawn cards one by one, in the order GashaMovieSceneContext sorted
/// them, each with its image, name and the NEW mark, and plays its skill voice. A tap shows the
/// next card and the skip button goes to the end; after the last card comes the list of the
/// drawn cards (GashaGetCardListScene), which shows the header and footer again.
/// </summary>
public class GashaMovieScene : MonoBehaviour, IScene, IScene<GashaMovieSceneContext>
{
	public UITexture CardTexture;
	public UILabel NameLabel;
	public UILabel NewLabel;
	public UIButton ScreenButton;
	public UIButton SkipButton;

	private GashaMovieSceneContext mContext;

	private Subject<Unit> onTapSubject;

	private bool isSkip;

	GameObject IScene.gameObject { get { return gameObject; } }

	public void SetContext(GashaMovieSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);

		onTapSubject = new Subject<Unit>();
		EventDelegate.Set(ScreenButton.onClick, () => OnTapScreen());
		EventDelegate.Set(SkipButton.onClick, () => OnTapSkip());

		StartCoroutine(MovieRoutine());
		yield break;
	}

	IEnumerator MovieRoutine()
	{
		for (int i = 0; i < mContext.getList.Count && !isSkip; i++)
		{
			var info = mContext.getCards[i];

			// 立ち絵
			CardTexture.mainTexture = mContext.assets.Get(info.GetImagePath()) as Texture;
			NameLabel.text = info.mci_name;
			NewLabel.text = mContext.getList[i].new_flg == 1 ? "NEW" : string.Empty;
			SoundManager.Play(SoundID.SE_0011);

			// スキル1のボイス
			var skill = MasterData.Get<Data.Gen.MstSpecialSkill>(info.mci_specialskill1_id.ToString());
			if (skill != null && !string.IsNullOrEmpty(skill.mss_voice_key))
			{
				var clip = mContext.assets.Get(skill.GetVoicePath()) as AudioClip;
				if (clip != null) SoundManager.Play(clip);
			}

			// tap待ち
			yield return onTapSubject.Take(1).StartAsCoroutine();
		}

		BackScene();
	}

	void BackScene()
	{
		var context = new GashaGetCardListSceneContext();
		context.gashaID = mContext.gashaID;
		context.screenId = mContext.screenID;
		context.api = mContext.api;
		context.getList = mContext.getList;
		SceneManager.ChangeScene("GashaGetCardListScene", context);
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		mContext.assets.Dispose();
		yield break;
	}

	public void OnTapScreen()
	{
		onTapSubject.OnNext(Unit.Default);
	}

	public void OnTapSkip()
	{
		SoundManager.Play(SoundID.SE_0002);
		isSkip = true;
		onTapSubject.OnNext(Unit.Default);
	}
}
