/*
 * Runs a gacha selection screen. Init builds one swipeable page view, one page dot and that page's
 * draw buttons for each screen in the context's list, then centers the chosen page. The centering
 * callbacks keep currentScreen, the dots, background, visible buttons, stock count and item-cost
 * UI in step with the centered page. Arrow taps scroll and recenter with wraparound. A draw button
 * compares held credit to cost and opens either a confirm dialog leading to the movie scene or a
 * shortage dialog. SetContext must run before Init, since every step reads mContext.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public partial class GashaScene : MonoBehaviour, IScene, IScene<GashaSceneContext>
{
	public UITexture Background;
	public GashaView GashaViewPrefab;
	public UIWrapContent GashaViewContainer;
	public UIButton ArrowLeft;
	public UIButton ArrowRight;
	public UIGrid PageGrid;
	public UISprite PageDotPrefab;
	public UIButton CharaListButton;
	public Transform Stock;
	public UILabel StockLabel;
	public GashaButton GashaButtonPrefab;
	public UIGrid GashaButtonContainer;
	public MessageDialog MessageDialogPrefab;
	public Transform EventGashaUI;
	public UITexture EventGashaCostIcon;
	public UILabel EventGashaCostLabel;

	private static bool showStoreReviewFlag = false;
	private GashaSceneContext mContext;
	/// <summary>
	/// Screen ID of the centered page. Null means no page has been centered yet, which
	/// OnChangeSelectGasha treats as a first display.
	/// </summary>
	private string currentScreen = null;
	/// <summary>
	/// These three tables are keyed by screen ID, screen ID and gacha ID, and are filled once in
	/// Init.
	/// </summary>
	private Dictionary<string, UISprite> mDotTable;
	private Dictionary<string, GashaView> mViewTable;
	private Dictionary<string, GashaButton> mButtonTable;

	/// <summary>
	/// Arguments are {0} cost name, {1} cost value, {2} gacha type text, {3} credit held and {4}
	/// unit text. ShowLackMessage appends a line reusing {0}.
	/// </summary>
	private static readonly string DialogMessageFormat =
		"{0}を[ff0000]{1}[-]{4}消費して\n{2}招集をしますか？\n[ff0000]※キャラクターBOX所持上限を超えた場合、\n自動的にプレゼントボックスへ送られます。[-]\n所持{0} {3}{4}";

  GameObject IScene.gameObject { get { return gameObject; } }

	public void SetContext(GashaSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		SoundManager.Play(SoundID.BGM_0002, false, 2);

		// ページの準備
		currentScreen = null;

		// Page choice: first a screen whose ID equals gashaID, then a screen holding a button with
		// that gacha ID, and otherwise the first list entry.
		if (!string.IsNullOrEmpty(mContext.gashaID))
		{
			if (mContext.GashaList.Any(x => x.ScreenID == mContext.gashaID))
			{
				// 指定されたページを表示
				currentScreen = mContext.gashaID;
			}
			else
			{
				var target = mContext.GashaList.FirstOrDefault(x => x.Buttons.Any(y => y.GashaID == mContext.gashaID));
				if (target != null)
				{
					// 指定されたガシャを含むページを表示
					currentScreen = target.ScreenID;
				}
			}
		}

		if (string.IsNullOrEmpty(currentScreen))
		{
			// 指定がない場合表示順で並んでいる先頭
			currentScreen = mContext.GashaList[0].ScreenID;
		}

		// ToDictionary throws on duplicate ScreenIDs. Names are zero-padded by DisplayOrder so
		// that alphabetical sorting follows display order. For example, order 3 becomes
		// GashaView_0003 and sorts before GashaView_0012.
		mViewTable = mContext.GashaList.ToDictionary(x => x.ScreenID, gasha =>
		{
			var view = NGUITools.AddChild(GashaViewContainer.gameObject, GashaViewPrefab.gameObject)
				.GetComponent<GashaView>();
			view.name = string.Format("GashaView_{0:0000}", gasha.DisplayOrder);
			view.SetData(mContext.assets, gasha);
			view.gameObject.SetActive(true);
			return view;
		});

		// プレハブは非表示にします
		GashaViewPrefab.gameObject.SetActive(false);

		GashaViewContainer.SortAlphabetically();

		// With one page or none, the arrows are hidden and view colliders are turned off so there
		// is nothing to page through.
		if (mViewTable.Count <= 1)
		{
			ArrowLeft.gameObject.SetActive(false);
			ArrowRight.gameObject.SetActive(false);

			foreach (var view in mViewTable.Values)
			{
				view.GetComponent<Collider>().enabled = false;
			}
		}

		PageDotPrefab.gameObject.SetActive(false);
		// One dot per screen, following the view table's key order; the index is used only in the
		// dot's name.
		mDotTable = mViewTable.Keys.Select((screen, index) => new {screen, index})
			.ToDictionary(x => x.screen, x =>
			{
				var dot = NGUITools.AddChild(PageGrid.gameObject,
					PageDotPrefab.gameObject).GetComponent<UISprite>();
				dot.name = string.Format("{0}_{1:00}", PageDotPrefab.name, x.index);
				dot.gameObject.SetActive(true);
				return dot;
			});

		PageGrid.Reposition();

		// Buttons from every page go into one table, so a gacha ID repeated across pages throws.
		// The ID is copied to a local so each click closure keeps its own value.
		mButtonTable = mContext.GashaList
			.SelectMany(x => x.Buttons)
			.ToDictionary(x => x.GashaID, execButton =>
			{
				string gashaID = execButton.GashaID;
				GashaButton execGasha = NGUITools.AddChild(GashaButtonContainer.gameObject,
					GashaButtonPrefab.gameObject).GetComponent<GashaButton>();
				execGasha.name = string.Format("GashaButton_{0}", gashaID);
				execGasha.SetData(mContext.assets, execButton);
				EventDelegate.Set(execGasha.onClick, () => OnTapGashaButton(gashaID));

				return execGasha;
			});

		// プレハブは非表示にします
		GashaButtonPrefab.gameObject.SetActive(false);

		EventDelegate.Set(ArrowLeft.onClick, MoveLeft);
		EventDelegate.Set(ArrowRight.onClick, MoveRight);

		// ガシャ提供キャラ一覧
		EventDelegate.Set(CharaListButton.onClick, OnTapPrizeListButton);

		UICenterOnChild centerOnChild = GashaViewContainer.GetComponent<UICenterOnChild>();
		centerOnChild.onCenter = OnChangeSelectGasha;
		centerOnChild.onFinished = OnChangeSelectGashaFinished;

		// currentScreen is cleared after the lookup so the centering callback sees a change from
		// null. It then does the full page refresh without the page-turn sound.
		GashaView gashaView = mViewTable[currentScreen];
		currentScreen = null;

		// Maximum spring strength makes the first centering effectively instant. The old strength
		// is restored so later swipes animate.
		var springStrength = centerOnChild.springStrength;
		centerOnChild.springStrength = int.MaxValue;
		centerOnChild.CenterOn(gashaView.transform);
		centerOnChild.springStrength = springStrength;

		// チュートリアル用処理
		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			SoundManager.Play(SystemVoiceID.v_006_008_001, true, 1);
		}

		if (!TutorialController.IsFinished(TutorialFlag.DrawGasha)
			|| !TutorialController.IsFinished(TutorialFlag.NavigatePartyEdit)
			|| !TutorialController.IsFinished(TutorialFlag.DrawMedalGasha)
			|| !TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			// The tutorial coroutine runs as an observable; any exception goes to the scene error
			// handler.
			TutorialRoutine().ToObservable()
				.Subscribe(_ => { }, e => SceneManager.ErrorHandler(e));
		}

		// 戻るボタンでマイページへ戻る
		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			// The back button is registered only once the last tutorial step has finished.
			CommonUI.BackButton.AddCallback(() =>
			{
				SoundManager.Play(SoundID.SE_0003, false, 2);
				SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
			}, true);
		}

		// リセットの場合は、対象のガチャのみ
		if (mContext.resetKeys != null)
		{
			// This expects currentScreen to have been set again by the onCenter callback during
			// CenterOn above. Only buttons on the centered page are checked for a reset notice.
			var gashaData = mContext.GashaList.Find(x => x.ScreenID == currentScreen);
			var dataItem = gashaData.Buttons.FirstOrDefault(x => mContext.resetKeys.Contains(x.GashaID));

			if (dataItem != null)
			{
				var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null, true)
					.GetComponent<MessageDialog>();
				dialog.SetMessage(dataItem.Title, "出現キャラクター残数が「0」になったため、リセットされました。");
				dialog.AddButton("OK", dialog.Close, "bule");
			}
		}

		yield break;
	}

	public IEnumerator Unload()
	{
		TutorialController.Trigger("Unload");
		yield break;
	}

	public IEnumerator Dispose()
	{
		mContext.assets.Dispose();
		yield break;
	}

	/// <summary>
	/// Called when a page becomes centered. It swaps dot sprites and loop animations from the old
	/// page to the new one, then rebuilds the page-dependent UI from that screen's data.
	/// </summary>
	private void OnChangeSelectGasha(GameObject centered)
	{
		GashaView view = centered.GetComponent<GashaView>();
		string old = currentScreen;
		// This is a reverse lookup from view to screen ID; First throws if the view is not in the
		// table.
		currentScreen = mViewTable.First(x => x.Value == view).Key;

		// Recentering the same page returns early, with no sound and no refresh.
		if (old == currentScreen)
		{
			return;
		}

		if (!string.IsNullOrEmpty(old))
		{
			SoundManager.Play(SoundID.SE_0005, false, 2);
		}

		if (!string.IsNullOrEmpty(old))
		{
			mDotTable[old].spriteName = "banner_point";
			mViewTable[old].StopLoopImage();
		}

		mDotTable[currentScreen].spriteName = "banner_point_select";
		mViewTable[currentScreen].StartLoopImage();

		var gasha = mContext.GashaList.Find(x => x.ScreenID == currentScreen);

		// 背景
		Background.mainTexture = mContext.assets.Get(gasha.BackgroundBaseImage) as Texture;

		// 表示中ページのボタンのみ表示
		foreach (string gashaID in mButtonTable.Keys)
		{
			GashaButton execGasha = mButtonTable[gashaID];
			if (gasha.Buttons.Any(x => x.GashaID == gashaID))
			{
				execGasha.gameObject.SetActive(true);
			}
			else
			{
				execGasha.gameObject.SetActive(false);
			}
		}

		GashaButtonContainer.Reposition();

		// 残数
		if (gasha.BoxCount > 0 || gasha.IsEnableBoxReset)
		{
			Stock.gameObject.SetActive(true);
			StockLabel.text = string.Format("{0}", gasha.BoxCount);
		}
		else
		{
			Stock.gameObject.SetActive(false);
		}

		// イベントガチャUI
		var button = gasha.Buttons[0];
		if (button.CostType != Gasha.CostType.Item)
		{
			EventGashaUI.gameObject.SetActive(false);
		}
		else
		{
			EventGashaUI.gameObject.SetActive(true);
			EventGashaCostIcon.mainTexture = mContext.assets.Get(button.GetCostIcon()) as Texture;
			EventGashaCostLabel.text = button.CostCredit.ToString();
		}

		// ページ送りボタンを無効化。
		ArrowLeft.enabled = false;
		ArrowRight.enabled = false;
	}

	private void OnChangeSelectGashaFinished()
	{
		ArrowLeft.enabled = true;
		ArrowRight.enabled = true;
	}

	private void OnTapGashaButton(string gashaID)
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		var gasha = mContext.GashaList.Find(x => x.ScreenID == currentScreen);
		var button = gasha.Buttons.Find(x => x.GashaID == gashaID);

		// Credit below cost goes to the shortage dialog instead of the confirm dialog.
		if (button.CostCredit < button.CostValue)
		{
			ShowLackMessage(gashaID);
			return;
		}

		var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null, true)
			.GetComponent<MessageDialog>();
		dialog.SetMessage(
			button.Title,
			string.Format(
				DialogMessageFormat,
				button.CostName,
				button.CostValue,
				button.GashaTypeText,
				button.CostCredit,
				button.CostUnitText
			));
		dialog.AddButton("キャンセル", dialog.Close, "red");
		dialog.AddButton("招集する", () => DrawGasha(gashaID), "bule");
	}

	private void DrawGasha(string gashaID)
	{
		TutorialController.Trigger("TapGashaButton");

		// The page and button are looked up by currentScreen at confirm time, so button data comes
		// from the centered page.
		var gasha = mContext.GashaList.Find(x => x.ScreenID == currentScreen);
		GashaMovieSceneContext context = new GashaMovieSceneContext();
		context.defenseGasha = false;
		context.gashaID = gashaID;
		context.screenID = currentScreen;
		context.buttonData = gasha.Buttons.Find(x => x.GashaID == gashaID);
		SceneManager.ChangeScene<GashaMovieSceneContext>("GashaMovieScene", context, false);
	}

	private void ShowLackMessage(string gashaID)
	{
		var gasha = mContext.GashaList.Find(x => x.ScreenID == currentScreen);
		var button = gasha.Buttons.Find(x => x.GashaID == gashaID);

		var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null, true)
			.GetComponent<MessageDialog>();
		dialog.SetMessage(
			button.Title,
			string.Format(
				DialogMessageFormat + "\n\n[ff0000]{0}が足りません。[-]",
				button.CostName,
				button.CostValue,
				button.GashaTypeText,
				button.CostCredit,
				button.CostUnitText
			));

		// Stone costs offer a purchase. The first callback hides this scene. The second reloads
		// GashaScene with this gashaID, so Init reopens the page that contains it.
		if (button.CostType == Gasha.CostType.Stone)
		{
			dialog.AddButton("キャンセル", dialog.Close, "red");
			dialog.AddButton("鬼呪石を購入する",
				() => StonePurchaseScene.Open(() => gameObject.SetActive(false),
					() =>
					{
						GashaSceneContext context = new GashaSceneContext();
						context.gashaID = gashaID;
						SceneManager.ChangeScene<GashaSceneContext>("GashaScene", context, false);
					}), "bule");
		}
		else
		{
			dialog.AddButton("OK", dialog.Close, "bule");
		}
	}

	private void OnTapPrizeListButton()
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		var gasha = mContext.GashaList.Find(x => x.ScreenID == currentScreen);
		GashaPrizeListScene.Open(gasha);
	}

	private void MoveLeft()
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		var scroll = GashaViewContainer.GetComponentInParent<UIScrollView>();
		// Scrolls slightly, then recenters one frame later. The UI lock blocks input in between
		// and is released after MoveView.
		scroll.Scroll(-0.5f);

		var token = CommonUI.UILock();
		Observable.Return(Unit.Default).DelayFrame(1)
			.Subscribe(_ =>
			{
				MoveView(-1);
				token.Dispose();
			});
	}

	private void MoveRight()
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		var scroll = GashaViewContainer.GetComponentInParent<UIScrollView>();
		scroll.Scroll(0.5f);

		var token = CommonUI.UILock();
		Observable.Return(Unit.Default).DelayFrame(1)
			.Subscribe(_ =>
			{
				MoveView(+1);
				token.Dispose();
			});
	}

	private void MoveView(int diff)
	{
		var keys = mViewTable.Keys.ToList();
		int index = keys.IndexOf(currentScreen);
		// Wraps around both ends. For example, with 3 keys, index 0 and diff -1, (0 - 1 + 3) % 3 =
		// 2 selects the last page. This relies on key order matching the order the views were
		// added.
		string next = keys[(index + diff + keys.Count) % keys.Count];

		UICenterOnChild centerOnChild = GashaViewContainer.GetComponent<UICenterOnChild>();
		centerOnChild.CenterOn(mViewTable[next].transform);
	}
}
