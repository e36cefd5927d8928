/*
 * Runs the step-by-step tutorials of the quest screen. SetUp picks the first unfinished tutorial
 * in a fixed order, and for the first four it blocks every BoxCollider under the root, the scroll
 * wheel and the footer; Init then starts the coroutine for the picked tutorial. Each coroutine
 * shows navigation messages and a guide pointer, re-enables only what should be tapped, and waits
 * on mIsDone, which other classes set through SetNextEvent or SetSupportBannerCollider.
 * GetIsActive lets those classes ask whether they should restrict their own colliders as well.
 */
using System.Collections;
using UnityEngine;
using UniRx;
using SmartLocalization;

public class QuestTutorialController : MonoBehaviour
{
	/// <summary>
	/// 初回半額表示内のクエスト開始ボタンの位置
	/// </summary>
	[SerializeField]
	private Vector3 GashaPosition = new Vector3(44.0f,-470.0f,0.0f);

	/// <summary>
	/// エリアバナーの位置
	/// </summary>
	[SerializeField]
	private Vector3 AreaBannerPosition = new Vector3(-260.0f,-200.0f,0.0f);

	/// <summary>
	/// クエスト詳細バナーの位置
	/// </summary>
	[SerializeField]
	private Vector3 DetailBannerPosition = new Vector3(-16.0f,152.0f,0.0f);

	/// <summary>
	/// サポートバナーの位置
	/// </summary>
	[SerializeField]
	private Vector3 SupportBannerPosition = new Vector3(-16.0f,292.0f,0.0f);

	/// <summary>
	/// 出撃ボタンの位置
	/// </summary>
	[SerializeField]
	private Vector3 SortiePosition = new Vector3(-16.0f,-313.0f,0.0f);

	/// <summary>
	/// ScrollWheelオブジェクト
	/// </summary>
	[SerializeField]
	private QuestScrollWheel ScrollWheel;

	/// <summary>
	/// 出撃ボタンのオブジェクト
	/// </summary>
	[SerializeField]
	private Collider Sortie;


	/// <summary>
	/// クエスト画面シーン
	/// </summary>
	[SerializeField]
	private QuestScene Scene;

	/// <summary>
	/// クエスト本編エリアボタンのコライダー
	/// </summary>
	[SerializeField]
	private Collider StoryCollider;

	/// <summary>
	/// Handshake flag: a coroutine clears it, then polls each frame until SetNextEvent sets it. The
	/// clear must come before the wait, or a signal left over from an earlier step would end the
	/// wait at once.
	/// </summary>
	private bool mIsDone = false;

	private TutorialFlag mTutorialFlag;

	public TutorialFlag tutorialFlag
	{
		get { return mTutorialFlag; }
	}

	/// <summary>
	/// Set only when Init starts one of the five tutorial coroutines.
	/// </summary>
	private bool mIsInit = false;

	public bool isInit
	{
		get { return mIsInit; }
	}

	/// <summary>
	/// 現在のチュートリアルフラグを確認
	/// </summary>
	public void SetUp()
	{
		// Checked in order, so the first unfinished flag wins; for example, with SelectQuest1 and
		// NavigateGasha finished but SelectQuest2 not, SelectQuest2 is chosen. The defense
		// slideshow also needs vampire call to be enabled in the scene context. If none qualifies,
		// mTutorialFlag keeps whatever value it already held.
		if (!TutorialController.IsFinished(TutorialFlag.SelectQuest1))
		{
			// 高クリ1エリア目
			SetInvalidCollider();
			mTutorialFlag = TutorialFlag.SelectQuest1;
		}
		else if (!TutorialController.IsFinished(TutorialFlag.NavigateGasha))
		{
			// ガチャナビ
			SetInvalidCollider();
			mTutorialFlag = TutorialFlag.NavigateGasha;
		}
		else if (!TutorialController.IsFinished(TutorialFlag.SelectQuest2))
		{
			// 高クリ2エリア目
			SetInvalidCollider();
			mTutorialFlag = TutorialFlag.SelectQuest2;
		}
		else if (!TutorialController.IsFinished(TutorialFlag.NavigateMedalGasha))
		{
			// ガチャナビ
			SetInvalidCollider();
			mTutorialFlag = TutorialFlag.NavigateMedalGasha;
		}
		else if (!TutorialController.IsFinished(TutorialFlag.SlideshowDefense) && Scene.context.IsEnableVampireCall)
		{
			// ディフェンス説明
			mTutorialFlag = TutorialFlag.SlideshowDefense;
		}
	}

	/// <summary>
	/// それぞれのチュートリアルに応じた初期化を行う
	/// </summary>
	public void Init()
	{
		// Any other flag starts nothing and leaves isInit false.
		switch(mTutorialFlag)
		{
		case TutorialFlag.SelectQuest1:
			mIsInit = true;
			StartCoroutine(StartQuest1Tutorial());
			break;
		case TutorialFlag.NavigateGasha:
			mIsInit = true;
			StartCoroutine(StartNavigateGasha());
			break;
		case TutorialFlag.SelectQuest2:
			mIsInit = true;
			StartCoroutine(StartQuest2Tutorial());
			break;
		case TutorialFlag.NavigateMedalGasha:
			mIsInit = true;
			StartCoroutine(StartNavigateMedalGasha());
			break;
		// Unlike the other four, this tutorial blocks colliders here, since SetUp left them alone
		// for it.
		case TutorialFlag.SlideshowDefense:
			mIsInit = true;
			SetInvalidCollider();
			StartCoroutine(StartSlideshowDefense());
			break;
		}
	}

	/// <summary>
	/// 開始処理終了通知
	/// </summary>
	public void SetNextEvent()
	{
		mIsDone = true;
	}


	public void SetBannerCollider(GameObject[] banners, GameObject activeBanner)
	{
		// Outside the four restricting tutorials this does nothing. Inside them it disables every
		// banner's collider and then enables only activeBanner's; each object passed needs a
		// Collider component.
		if (!GetIsActive()) return;

		foreach (var banner in banners)
		{
			banner.GetComponent<Collider>().enabled = false;
		}

		activeBanner.GetComponent<Collider>().enabled = true;
	}

	/// <summary>
	/// サポート装備コライダー無効化
	/// </summary>
	public void SetInvalidSupportCollider(Transform root)
	{
		if (!GetIsActive()) return;

		// Passing true includes colliders on inactive children, so ones shown later are already
		// disabled.
		var colliders = root.GetComponentsInChildren<Collider>(true);
		foreach (var collider in colliders)
		{
			collider.enabled = false;
		}
	}

	/// <summary>
	/// サポート装備バナーコライダー有効化
	/// </summary>
	public void SetSupportBannerCollider(GameObject banner)
	{
		if (!GetIsActive()) return;

		banner.GetComponent<Collider>().enabled = true;
		// Enabling the support banner also sets mIsDone, which ends whichever wait the running
		// coroutine is in.
		SetNextEvent();
	}

	/// <summary>
	/// チュートリアル進行中かを他クラスに知らせる
	/// </summary>
	public bool GetIsActive()
	{
		// SlideshowDefense returns false: it blocks taps only while its slides play and unblocks
		// them itself.
		switch(mTutorialFlag)
		{
		case TutorialFlag.SelectQuest1:
		case TutorialFlag.NavigateGasha:
		case TutorialFlag.SelectQuest2:
		case TutorialFlag.NavigateMedalGasha:
			return true;
		}
		return false;
	}

	/// <summary>
	/// 高クリ1エリア目
	/// </summary>
	private IEnumerator StartQuest1Tutorial()
	{
		// エリア選択モーダル
		yield return TutorialNavi.TutorialPhase01_Area1_Select.Show().ToLazyTask().Start();
		// エリアバナーをタップさせる
		ScrollWheel.areaBannerActive.GetComponent<Collider>().enabled = true;
		// Only the area banner's collider was re-enabled just before this; the guide stays up
		// until SetNextEvent, and then that collider is switched off again.
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(AreaBannerPosition))
		{
			while (!mIsDone) yield return null;
		}
		ScrollWheel.areaBannerActive.GetComponent<Collider>().enabled = false;
		// クエスト選択モーダル
		mIsDone = false;
		while (!mIsDone) yield return null;
		// Cleared before the quest-select modal, so a signal sent while the modal shows also ends
		// the following banner wait, which has no reset of its own.
		mIsDone = false;
		yield return TutorialNavi.TutorialPhase01_Quest1_Select.Show().ToLazyTask().Start();
		// クエストバナーをタップさせる
		using (TutorialController.ShowGuideAllow(DetailBannerPosition))
		{
			while (!mIsDone) yield return null;
		}

		// 出撃ボタンをタップさせる
		Sortie.enabled = true;
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(SortiePosition))
		{
			while (!mIsDone) yield return null;
		}

		// Only the footer is restored here; this coroutine does not re-enable the other
		// BoxColliders that SetUp blocked.
		SetFooterButton(true);
	}

	/// <summary>
	/// ガチャナビ
	/// </summary>
	private IEnumerator StartNavigateGasha()
	{
		// SetUp disabled all footer buttons, and this one alone is turned back on while the
		// messages and guide run.
		CommonUI.Instance.Footer.GashaButton.enabled = true;
		// 表示仕様
		yield return TutorialNavi.TutorialPhase03_Reward.Show().ToLazyTask().Start();
		// 半額ガチャに誘導
		yield return TutorialNavi.TutorialPhase03_Gasha01_Intro.Show().ToLazyTask().Start();
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(GashaPosition))
		{
			while (!mIsDone) yield return null;
		}

		SetFooterButton(true);
	}

	/// <summary>
	/// 高クリ2エリア目
	/// </summary>
	private IEnumerator StartQuest2Tutorial()
	{
		// エリア選択モーダル
		yield return TutorialNavi.TutorialPhase03_Area2_Select.Show().ToLazyTask().Start();
		// エリアバナーをタップさせる
		ScrollWheel.areaBannerActive.GetComponent<Collider>().enabled = true;
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(AreaBannerPosition))
		{
			while (!mIsDone) yield return null;
		}
		ScrollWheel.areaBannerActive.GetComponent<Collider>().enabled = false;
		// クエスト選択モーダル
		mIsDone = false;
		while (!mIsDone) yield return null;
		// Unlike the first quest tutorial, the flag is cleared after this modal, right before the
		// banner guide.
		yield return TutorialNavi.TutorialPhase03_Quest2_Select.Show().ToLazyTask().Start();
		// クエストバナーをタップさせる
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(DetailBannerPosition))
		{
			while (!mIsDone) yield return null;
		}
		// サポート装備選択モーダル
		mIsDone = false;
		while (!mIsDone) yield return null;
		yield return TutorialNavi.TutorialPhase03_Support2_Select.Show().ToLazyTask().Start();
		// サポート装備をタップさせる
		using (TutorialController.ShowGuideAllow(SupportBannerPosition))
		{
			// Cleared inside the guide block, after the pointer is shown, so only a signal sent
			// from here on ends the wait.
			mIsDone = false;
			while (!mIsDone) yield return null;
		}

		// 出撃ボタンをタップさせる
		Sortie.enabled = true;
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(SortiePosition))
		{
			while (!mIsDone) yield return null;
		}

		SetFooterButton(true);
	}

	/// <summary>
	/// ガチャナビ
	/// </summary>
	private IEnumerator StartNavigateMedalGasha()
	{
		CommonUI.Instance.Footer.GashaButton.enabled = true;
		// メダルガチャに誘導
		yield return TutorialNavi.TutorialPhase05_Medal01_Intro.Show().ToLazyTask().Start();
		yield return TutorialNavi.TutorialPhase05_Medal02.Show().ToLazyTask().Start();
		mIsDone = false;
		using (TutorialController.ShowGuideAllow(GashaPosition))
		{
			while (!mIsDone) yield return null;
		}

		SetFooterButton(true);
	}

	/// <summary>
	/// ヴァンパイアコールを促す
	/// </summary>
	private IEnumerator StartSlideshowDefense()
	{
		yield return TutorialNavi.DefenseBattleMessage1.Show().ToLazyTask().Start();
		yield return TutorialNavi.DefenseBattleMessage2.Show().ToLazyTask().Start();

		yield return TutorialNavi.DefenseBattleMessage3.Show().ToLazyTask().Start();
		yield return TutorialNavi.DefenseBattleMessage4.Show().ToLazyTask().Start();
		yield return TutorialController.ShowSlideShow("51-1", 5).ToLazyTask().Start();

		// Re-enables every BoxCollider under the root, inactive ones included, which undoes the
		// block from Init; the story area collider is then the only one switched back off.
		var colliders = transform.root.GetComponentsInChildren<BoxCollider>(true);
		foreach (var collider in colliders)
		{
			collider.enabled = true;
		}
		StoryCollider.enabled = false;
		ScrollWheel.enabled = true;

		// Among the coroutines here, only this one reports its finish flag, through a Subscribe
		// with no handlers.
		SetFooterButton(true);

		// チュートリアルフラグをサーバーに送信する
		TutorialController.SendFinishFlag(TutorialFlag.SlideshowDefense).Subscribe();
	}

	/// <summary>
	/// チュートリアル範囲外のタップを無効にする
	/// </summary>
	private void SetInvalidCollider()
	{
		// Passing true includes inactive children, so hidden buttons that are shown later are
		// blocked too.
		var colliders = transform.root.GetComponentsInChildren<BoxCollider>(true);
		foreach (var collider in colliders)
		{
			collider.enabled = false;
		}
		ScrollWheel.enabled = false;
		SetFooterButton(false);
	}

	/// <summary>
	/// フッターボタンのInvalidAreaを無効化する
	/// Footer.enabled = falseだと半額ガチャで大白詰ボタン反応しなくなるのでこの方式を取っている
	/// </summary>
	/// <param name="isEnabled">有効、無効</param>
	private void SetFooterButton(bool isEnabled)
	{
		CommonUI.Instance.Footer.MypageButton.enabled = isEnabled;
		CommonUI.Instance.Footer.CharacterButton.enabled = isEnabled;
		CommonUI.Instance.Footer.QuestButton.enabled = isEnabled;
		CommonUI.Instance.Footer.GashaButton.enabled = isEnabled;
		CommonUI.Instance.Footer.ShopButton.enabled = isEnabled;
		CommonUI.Instance.Footer.FriendButton.enabled = isEnabled;
	}
}
