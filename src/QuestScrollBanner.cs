/*
 * Builds one banner and one indicator light per party and tracks the current page in mNowBanner.
 * Pages change through next/prev clicks, through UICenterOnChild after a drag, and through
 * Create's first SetPage. Each in-range change calls QuestConfirm.OnPage with a 1-based number.
 * Awake caches the components that Create uses.
 */
using System;
using UnityEngine;

/// <summary>
/// クエスト挑戦確認ページ: スクロールバナー
/// </summary>
[RequireComponent(typeof(UICenterOnChild))]
[RequireComponent(typeof(UIScrollView))]
[RequireComponent(typeof(UIGrid))]
public class QuestScrollBanner : MonoBehaviour
{
	#region SerializeField
	[SerializeField] GameObject lights = null;
	[SerializeField] UIWidget NextButton = null;
	[SerializeField] UIWidget PrevButton = null;
	#endregion
	int mMax;
	int mNowBanner = 0;
	bool mIsDragInit = false;

	UnityEngine.GameObject[] mBanners = null;
	QuestScrollLight[] mLights = null;
	UIGrid mGrid;
	UIGrid mLightsGrid;
	UIScrollView mScrollView;
	UIPanel mPanel;
	UICenterOnChild mCenterOnChild;
	UIRoot mRoot;

	// メッセージの送信先
	QuestConfirm mReceiveGameObject = null;

	public GameObject[] Create(GameObject bannerPrefab, GameObject lightPrefab, int max, QuestConfirm receiveGameObject, int number)
	{
		mMax = max;
		mReceiveGameObject = receiveGameObject;
		mBanners = new GameObject[max];
		mLights = new QuestScrollLight[max];

		for (int i = 0; i < max; i++)
		{
			// バナー
			GameObject banner = NGUITools.AddChild(gameObject, bannerPrefab);
			banner.name = "Banner" + i;
			UIWidget[] banners = banner.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget widget in banners)
			{
				// Each banner's widget depths are raised by 200 + i*100, so banner 2 adds 400.
				// Later banners draw above earlier ones, and all sit apart from the lights at 100
				// + i.
				widget.depth += 200 + i * 100;
			}
			mBanners[i] = banner;

			// ライト
			GameObject light = NGUITools.AddChild(lights, lightPrefab);
			light.name = "Light" + i;
			UIBasicSprite lightSprite = light.GetComponent<UIBasicSprite>();
			lightSprite.depth = 100 + i;
			mLights[i] = light.GetComponent<QuestScrollLight>();
		}

		// ドラッグする位置をずらす
		SetPage(number, true);
		// Clip offset and position move by one root width per page. For example, page 2 with width
		// 640 shifts 1280, so the starting banner is in view.
		mPanel.clipOffset = new Vector2(mRoot.manualWidth * number, mPanel.clipOffset.y);
		gameObject.transform.localPosition = new Vector3(-mRoot.manualWidth * number, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);

		mGrid.Reposition();
		mLightsGrid.Reposition();

		// 中心に来たときの処理を入れる
		mCenterOnChild.onCenter = DragBanner;
		return mBanners;
	}

	public void Delete()
	{
		mScrollView.ResetPosition();
		// The child count is read up front, and child 0 is removed on each pass because detaching
		// it moves the next child to index 0.
		for (int i = gameObject.transform.childCount, j = 0; j < i; j++)
		{
			Transform banner = gameObject.transform.GetChild(0);
			banner.parent = null;
			Destroy(banner.gameObject);

			Transform light = lights.transform.GetChild(0);
			light.parent = null;
			Destroy(light.gameObject);
		}
		mBanners = null;
		mLights = null;
		mCenterOnChild.onCenter = null;
	}

	public void OnClickNext()
	{
		SoundManager.Play(SoundID.SE_0002, false);
		mNowBanner++;
		SetPage(mNowBanner);
	}

	public void OnClickPrev()
	{
		SoundManager.Play(SoundID.SE_0002, false);
		mNowBanner--;
		SetPage(mNowBanner);
	}

	public void DragBanner(GameObject go)
	{
		// 初期化時はなにもしない
		if (!mIsDragInit)
		{
			mIsDragInit = true;
			return;
		}

		// バナー名から番号を取得する
		int number = int.Parse(go.name.Replace("Banner", string.Empty));

		// 現在のページと変わらないなら何もしない
		if (number == mNowBanner)
		{
			return;
		}

		// ページ設定
		SetPage(number);
	}

	public void SetPage(int number, bool isInit = false)
	{
		if (!isInit) SoundManager.Play(SoundID.SE_0005, false);

		// Out-of-range numbers clamp to the ends without messaging QuestConfirm. For example, Next
		// on the last page passes mMax and is clamped back to mMax-1.
		if (number < 0)
		{
			mNowBanner = 0;
		}
		else if (number >= mMax)
		{
			mNowBanner = mMax - 1;
		}
		else
		{
			mNowBanner = number;
			SendMessagePage();
		}

		// ボタンの表示
		if (mNowBanner == 0)
		{
			NextButton.alpha = 1;
			PrevButton.alpha = 0;
		}
		else if (mNowBanner == mMax - 1)
		{
			NextButton.alpha = 0;
			PrevButton.alpha = 1;
		}
		else
		{
			NextButton.alpha = 1;
			PrevButton.alpha = 1;
		}

		mCenterOnChild.CenterOn(mBanners[mNowBanner].transform);
		for (int i = 0; i < mMax; i++)
		{
			if (i == mNowBanner)
			{
				mLights[i].OnLightOn();
			}
			else
			{
				mLights[i].OnLightOff();
			}
		}
	}

	void Awake()
	{
		mGrid = GetComponent<UIGrid>();
		mLightsGrid = lights.GetComponent<UIGrid>();
		mScrollView = GetComponent<UIScrollView>();
		mCenterOnChild = GetComponent<UICenterOnChild>();
		mPanel = GetComponent<UIPanel>();
		mRoot = GetComponentInParent<UIRoot>();
	}

	/// <summary>
	/// メッセージを送る
	/// </summary>
	void SendMessagePage()
	{
		if (mReceiveGameObject != null)
		{
			mReceiveGameObject.OnPage(mNowBanner+1);
		}
	}
}
