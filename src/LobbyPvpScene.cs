/*
 * Runs the PvP lobby screen. SetContext must run before Init, because every display method reads
 * mContext.MypageData. Init wires the buttons and loads the title image. It then fills the title,
 * league, performance and record panels, and picks one follow-up: an out-of-period notice that
 * returns to My Page, a tutorial routine, a rank-change animation, or a status voice with a
 * back-button callback. Most button handlers play a sound and change scene. Dispose puts the
 * normal header back.
 */
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using static WebAPI.Gen.GetPvpMypageData;
using Data.Gen;

public partial class LobbyPvpScene : MonoBehaviour, IScene, IScene<LobbyPvpSceneContext>
{
	/// <summary>
	/// Inspector references for the title banner; SetPVPTitleDisplay shows or hides them depending
	/// on pvp_status.
	/// </summary>
	[Serializable]
	private class UIPVPTitle
	{
		public UISprite BackgroundDefault;
		public UITexture Background;
		public UISprite Status;
		public UILabel Caption1;
		public UILabel Caption2;
		public UILabel Term;
		public UISprite AttrBonus;
		public UISprite AttrBonusText;
		public UILabel Campaign;
	}

	/// <summary>
	/// League panel widgets filled by SetLeagueInfoDisplay; RankUnitText is hidden whenever the
	/// rank label shows text instead of a number.
	/// </summary>
	[Serializable]
	private class UILeagueInfo
	{
		public UISprite Background;
		public UISprite Icon;
		public UILabel Caption;
		public UILabel Population;
		public UILabel Point;
		public UILabel BattleCount;
		public UILabel Rank;
		public Transform RankUnitText;
	}

	[Serializable]
	private class UIButtons
	{
		public UIButton Back;
		public UIButton Entry;
		public UIButton Record;
		public UIButton Help;
		public UIButton Reward;
		public UIButton Ranking;
		public UIButton EditTeam;
		public UIButton History;
	}

	/// <summary>
	/// NodeRoot, with NodeCaption and NodeLabel, is the template that SetRecordWindowDisplay clones
	/// into ViewGrid once per record row.
	/// </summary>
	[Serializable]
	private class UIRecordWindow
	{
		public Transform Root;
		public UIButton CloseButton;
		public UIScrollView ScrollView;
		public UIGrid ViewGrid;
		public Transform NodeRoot;
		public UILabel NodeCaption;
		public UILabel NodeLabel;
	}

	[Serializable]
	private class UITutorial
	{
		public UIWidget FinishEntry;
	}

	/// <summary>
	/// Added to the template at runtime, so each clone carries references to its own caption and
	/// label.
	/// </summary>
	private class UIRecordWindowNode : MonoBehaviour
	{
		public UILabel Caption;
		public UILabel Label;
	}

	[SerializeField]
	private UIPVPTitle Title;

	[SerializeField]
	private UILeagueInfo LeagueInfo;

	[SerializeField]
	private LobbyPerformance Performance;

	[SerializeField]
	private UIButtons Buttons;

	[SerializeField]
	private UIRecordWindow RecordWindow;

	[SerializeField]
	private UITutorial Tutorial;

	[SerializeField]
	private MessageDialog MessageDialogPrefab;

	[SerializeField]
	private Animator RankChangeEffectAnimator;

	[SerializeField]
	private UILabel[] PrevRankLabels;

	[SerializeField]
	private UILabel[] CurrentRankLabels;

	private LobbyPvpSceneContext mContext;

	/// <summary>
	/// Static, so it survives scene changes. When set, Init uses it instead of the server's
	/// league_change_info and then clears it, so a cached change plays only once.
	/// </summary>
	public static GetPvpMypageDataResponse.LeagueChangeInfo changeInfoCache;

	GameObject IScene.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}

	public void SetContext(LobbyPvpSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		SoundManager.Play(SoundID.BGM_0002);
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(true);
		CommonUI.Instance.HeaderLobby.AP = mContext.MypageData.pvp_ap;
		CommonUI.Instance.HeaderLobby.RecoveryTime = mContext.MypageData.next_recovery_date;
		EventDelegate.Set(Buttons.Back.onClick, OnTapBack);
		EventDelegate.Set(Buttons.Entry.onClick, OnTapEntry);
		EventDelegate.Set(Buttons.Record.onClick, OnTapRecord);
		EventDelegate.Set(Buttons.Help.onClick, OnTapHelp);
		EventDelegate.Set(Buttons.Reward.onClick, OnTapReward);
		EventDelegate.Set(Buttons.Ranking.onClick, OnTapRanking);
		EventDelegate.Set(Buttons.EditTeam.onClick, OnTapEditTeam);
		EventDelegate.Set(Buttons.History.onClick, OnTapHistroy);
		EventDelegate.Set(RecordWindow.CloseButton.onClick, OnTapRecordClose);
		// The loader is disposed when this block ends, so the title texture must be assigned
		// inside it.
		using (AssetLoader assets = new AssetLoader())
		{
			// This key must match the one SetPVPTitleDisplay passes to assets.Get.
			assets.Add(string.Format("Lobby/{0}", mContext.MypageData.pvp_title_img));

			assets.Load();
			while (!assets.isDone)
			{
				yield return null;
			}

			// Rethrowing ends the coroutine before any panel is filled.
			if (assets.error != null)
			{
				throw assets.error;
			}

			SetPVPTitleDisplay(assets);
			SetLeagueInfoDisplay();
			SetPerformanceDisplay();
			SetRecordWindowDisplay();
		}

		// A player who has not joined is blocked only outside a session. For example, join flag 0
		// with status 2 shows the notice, while join flag 0 with status 1 goes on to the tutorial
		// checks.
		if (mContext.MypageData.pvp_join_flg == 0 && mContext.MypageData.pvp_status != 1)
		{
			ShowExpiredMessage();
		}
		else if (!TutorialController.IsFinished(TutorialFlag.SlideshowLobby))
		{
			// The tutorial runs only while a session is open (status 1); otherwise the player gets
			// the expiry notice.
			if (mContext.MypageData.pvp_status != 1)
				ShowExpiredMessage();
			else
				TutorialRoutine().ToObservable().Subscribe(_ => { }, ex => SceneManager.ErrorHandler(ex));
		}
		else if (!TutorialController.IsFinished(TutorialFlag.SlideshowPvpEntry) || !TutorialController.IsFinished(TutorialFlag.SlideshowPvp1))
		{
			// Runs when either of the two entry slideshow flags is unfinished.
			if (mContext.MypageData.pvp_status != 1)
				ShowExpiredMessage();
			else
				EntryTutorialRoutine().ToObservable().Subscribe(_ => { }, ex => SceneManager.ErrorHandler(ex));
		}
		else if (mContext.MypageData.league_change_info != null || changeInfoCache != null)
		{
			// Labels show the old league from the change info and the new league from the current
			// mypage data.
			var changeInfo = mContext.MypageData.league_change_info;
			if (changeInfoCache != null)
			{
				changeInfo = changeInfoCache;
				changeInfoCache = null;
			}

			RankChangeEffectAnimator.gameObject.SetActive(true);
			foreach (var label in PrevRankLabels)
				label.text = changeInfo.league_name;
			foreach (var label in CurrentRankLabels)
				label.text = mContext.MypageData.league_name;
			// change_flag 1 means down, 2 stay and 3 up; any other value sets no trigger.
			switch (changeInfo.change_flag)
			{
				case 1: RankChangeEffectAnimator.SetTrigger("PvpRankDown"); break;
				case 2: RankChangeEffectAnimator.SetTrigger("PvpRankStay"); break;
				case 3: RankChangeEffectAnimator.SetTrigger("PvpRankUp"); break;
			}

			// Input stays locked until the layer-0 state reaches normalized time 1. At that point
			// the matching voice plays and the footer colliders are turned off, so only the
			// effect's button responds.
			var lockToken = CommonUI.UILock();
			Observable.EveryUpdate()
				.Where(_ => RankChangeEffectAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				.Take(1)
				.Subscribe(_ =>
				{
					lockToken.Dispose();
					switch (changeInfo.change_flag)
					{
						case 1: SoundManager.Play(SystemVoiceID.v_pvp_006); break;
						case 2: SoundManager.Play(SystemVoiceID.v_pvp_005); break;
						case 3: SoundManager.Play(SystemVoiceID.v_pvp_004); break;
					}
					CommonUI.Instance.Footer.SetButtonsColliderEnabled(false);
				});
			// Taps are ignored until the animation has finished. After that, the tap hides the
			// effect, restores the footer and registers a back callback that goes straight to My
			// Page without checking the record window.
			UIButton button = RankChangeEffectAnimator.GetComponentInChildren<UIButton>();
			EventDelegate.Set(button.onClick, () =>
			{
				if (RankChangeEffectAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
					return;
				RankChangeEffectAnimator.gameObject.SetActive(false);
				CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);
				CommonUI.BackButton.AddCallback(() =>
				{
					SoundManager.Play(SoundID.SE_0003);
					SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
				}, true);
			});
		}
		else
		{
			// Status 1, 2 and 3 each have a voice; any other status plays none.
			if (mContext.MypageData.pvp_status == 1)
				SoundManager.Play(SystemVoiceID.v_pvp_001);
			else if (mContext.MypageData.pvp_status == 2)
				SoundManager.Play(SystemVoiceID.v_pvp_002);
			else if (mContext.MypageData.pvp_status == 3)
				SoundManager.Play(SystemVoiceID.v_pvp_003);
			SetBackButtonCallback();
		}
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		// Undoes the header swap made at the start of Init.
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Status 3 hides everything except the status sprite and Caption2, then returns early.
	/// </summary>
	private void SetPVPTitleDisplay(AssetLoader assets)
	{
		//ステータスは未開催
		if (mContext.MypageData.pvp_status == 3)
		{
			Title.Background.gameObject.SetActive(false);
			Title.Status.spriteName = "Lobby_tournament_ic_jyunbi";
			Title.Caption1.gameObject.SetActive(false);
			Title.Term.gameObject.SetActive(false);
			Title.AttrBonus.gameObject.SetActive(false);
			Title.AttrBonusText.gameObject.SetActive(false);
			Title.Campaign.gameObject.SetActive(false);
			Title.Caption2.text = "次の開催に向けて準備中です。";
			return;
		}

		// The loaded texture replaces the default background only when an image name exists and
		// the player has joined; otherwise BackgroundDefault stays visible.
		if (string.IsNullOrEmpty(mContext.MypageData.pvp_title_img) || mContext.MypageData.pvp_join_flg == 0)
		{
			Title.Background.gameObject.SetActive(false);
		}
		else
		{
			Title.BackgroundDefault.gameObject.SetActive(false);
			Title.Background.mainTexture = assets.Get(string.Format("Lobby/{0}", mContext.MypageData.pvp_title_img)) as Texture;
		}

		switch (mContext.MypageData.pvp_status)
		{
			case 1:
				Title.Status.spriteName = "Lobby_tournament_ic_kaisai";
				break;
			case 2:
				Title.Status.spriteName = "Lobby_tournament_ic_syuukei";
				break;
		}
		Title.Caption1.text = mContext.MypageData.pvp_title1;
		Title.Caption2.text = mContext.MypageData.pvp_title2;
		// Full-width colon and spacing are part of the displayed text, for example "04月01日 12：00".
		var Format = "MM月dd日 HH：mm";
		Title.Term.text = string.Format("{0}　～　{1}",
								mContext.MypageData.start_date.ToString(Format),
								mContext.MypageData.end_date.ToString(Format));
		if (mContext.MypageData.pvp_status == 1)
		{
			// attribute_type is compared after subtracting one, so a value one above
			// CharaAttribute.NONE counts as having no bonus.
			if (mContext.MypageData.pvp_attribute_bonus == null || mContext.MypageData.pvp_attribute_bonus.attribute_type - 1 == (int)Battle.Const.CharaAttribute.NONE)
			{
				Title.AttrBonus.gameObject.SetActive(false);
				Title.AttrBonusText.gameObject.SetActive(false);
			}
			else
			{
				Title.AttrBonus.gameObject.SetActive(true);
				Title.AttrBonusText.gameObject.SetActive(true);
				Title.AttrBonus.spriteName = mContext.MypageData.pvp_attribute_bonus.icon_path;
			}
			
			if (mContext.MypageData.pvp_campaign_info == null)
			{
				Title.Campaign.gameObject.SetActive(false);
			}
			else
			{
				Title.Campaign.gameObject.SetActive(true);
				switch (mContext.MypageData.pvp_campaign_info.campaign_id)
				{
					// ポイント倍率上昇キャンペーン
					case 1:
						// value is in hundredths, so 150 shows as 1.5 and 200 as 2 through the
						// "#.##" format.
						Title.Campaign.text = string.Format("獲得ポイント{0:#.##}倍キャンペーン", mContext.MypageData.pvp_campaign_info.value / 100f);
						break;

					// Campaign ids other than 1 hide the label.
					default:
						Title.Campaign.gameObject.SetActive(false);
						break;
				}
			}
		}
		else
		{
			Title.AttrBonus.gameObject.SetActive(false);
			Title.AttrBonusText.gameObject.SetActive(false);
			Title.Campaign.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Players who have not joined get placeholder text and zero counts. Joined players get server
	/// values, with perfect wins folded into wins.
	/// </summary>
	private void SetLeagueInfoDisplay()
	{
		const string PointFormat		= "{0} pt";
		const string BattleCountFormat	= "{0}勝　{1}敗";

		// 未所属
		if (mContext.MypageData.pvp_join_flg == 0)
		{
			LeagueInfo.Background.gameObject.SetActive(false);
			LeagueInfo.Icon.gameObject.SetActive(false);
			LeagueInfo.Caption.text			= "未所属";
			LeagueInfo.Population.text		= "-";
			LeagueInfo.Point.text			= string.Format(PointFormat, 0);
			LeagueInfo.BattleCount.text		= string.Format(BattleCountFormat, 0, 0);
			LeagueInfo.Rank.text			= "未参加";
			LeagueInfo.RankUnitText.gameObject.SetActive(false);
			return;
		}

		LeagueInfo.Caption.text			= mContext.MypageData.league_name;
		LeagueInfo.Population.text		= string.Format("{0}", mContext.MypageData.ranking_join_count);
		LeagueInfo.Point.text			= string.Format(PointFormat, mContext.MypageData.ranking_point);
		// For example, 3 perfect wins, 5 wins and 2 losses display as 8 wins and 2 losses.
		LeagueInfo.BattleCount.text		= string.Format(
														BattleCountFormat,
														mContext.MypageData.perfect_win_count + mContext.MypageData.win_count,
														mContext.MypageData.lose_count
														);
		// During status 2 the rank is replaced by tallying text and the unit is hidden.
		if (mContext.MypageData.pvp_status == 2)
		{
			LeagueInfo.Rank.text		 = "集計中";
			LeagueInfo.RankUnitText.gameObject.SetActive(false);
			return;
		}

		// For any other status the numeric rank is shown, and RankUnitText keeps its current
		// active state.
		LeagueInfo.Rank.text			 = mContext.MypageData.@rank.ToString();
	}

	private void SetPerformanceDisplay()
	{
		// A master setting of "0" shows the single-mode notice from master data and skips
		// Performance.Init entirely.
		if (MasterData.Get<MstPvPSettingParam>("PVP_INDEPENDENT_LEAGUE_FLG").mpsp_value == "0")
		{
			Performance.SingleMode.gameObject.SetActive(true);
			Performance.SingleModeNotice.text = MasterData.Get<MstPvPSettingParam>("PVP_INDEPENDENT_LEAGUE_INFO_MESSAGE").mpsp_value;
			return;
		}

		Performance.SingleMode.gameObject.SetActive(false);
		Performance.Init(mContext.MypageData);
	}

	private void SetRecordWindowDisplay()
	{
		// The node component is attached to the template only if it is missing. The template is
		// then hidden, so only the clones appear.
		var nodePrefab				= NGUITools.AddMissingComponent<UIRecordWindowNode>(RecordWindow.NodeRoot.gameObject);
		nodePrefab.Caption			= RecordWindow.NodeCaption;
		nodePrefab.Label			= RecordWindow.NodeLabel;
		nodePrefab.gameObject.SetActive(false);

		int count					= 0;
		// count is captured and incremented per call, giving two-digit names such as Node_00 and
		// Node_01 in the order rows are added.
		Action<string, string> addNode	= (caption, label) =>
											{
												var node			= NGUITools.AddChild(RecordWindow.ViewGrid.gameObject, nodePrefab.gameObject).GetComponent<UIRecordWindowNode>();
												node.name			= string.Format("Node_{0:00}", count++);
												node.Caption.text	= caption;
												node.Label.text		= label;
												node.gameObject.SetActive(true);
											};
		var md						= mContext.MypageData;
		// Total battles is the sum of perfect wins, wins and losses; for example 2 + 6 + 4 shows
		// 12 battles.
		addNode("累計バトル回数", string.Format("{0}戦", md.total_perfect_win_count + md.total_win_count + md.total_lose_count));
		addNode("累計勝利数", string.Format("{0}勝", md.total_perfect_win_count + md.total_win_count));
		addNode("勝利内訳（大勝利 / 勝利）", string.Format("{0}勝 / {1}勝", md.total_perfect_win_count, md.total_win_count));
		addNode("累計敗北数", string.Format("{0}敗", md.total_lose_count));
		// Shows the larger of the all-time streak and the current best streak.
		addNode("大会内最高連勝回数※", string.Format("{0}回", Mathf.Max(md.alltime_best_win_streak, md.best_win_streak)));
		// Without a recorded best league name, the row shows the no-record text instead of league
		// and rank.
		addNode("最高到達ランキング順位（リーグ - 順位）※",
				!string.IsNullOrEmpty(md.alltime_best_league_name) ?
				string.Format("{0} - {1}位", md.alltime_best_league_name, md.alltime_best_rank) :
				"記録なし"
				);
		addNode("累計撃破数（★）", string.Format("{0}", md.total_defeat_count));

		// Lays out the clones added above.
		RecordWindow.ViewGrid.Reposition();
	}

	private void ShowExpiredMessage()
	{
		CompositeDisposable disposable = new CompositeDisposable();
		// Closing the dialog disposes the composite. That removes the empty back-button callback,
		// which was blocking back navigation while the dialog was open, and then changes to My
		// Page.
		var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, disposable.Dispose, true).GetComponent<MessageDialog>();

		dialog.ModalCover.gameObject.SetActive(true);
		dialog.SetMessage("お知らせ", "現在、大会の開催期間外です。\nはじめて「日本帝鬼軍・特務演習」を遊ぶ場合は、大会開催期間中のエントリーが必要です。\n\n次回の開催をお楽しみに！");
		dialog.AddButton("OK", dialog.Close, "bule");

		// OKボタンで閉じる
		disposable.Add(CommonUI.BackButton.AddCallback(() => { }, false));
		// 閉じたらマイページ
		disposable.Add(Disposable.Create(() => SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false)));
	}

	private void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
	}

	/// <summary>
	/// Entry is refused in any status other than 1, so tallying and out-of-period both get the
	/// dialog.
	/// </summary>
	private void OnTapEntry()
	{
		SoundManager.Play(SoundID.SE_0002);
		//大会開催期間外
		if (mContext.MypageData.pvp_status != 1)
		{
			var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null, true).GetComponent<MessageDialog>();

			dialog.ModalCover.gameObject.SetActive(true);
			dialog.SetMessage("大会開催期間外", "現在は大会の開催期間外のため、本機能は使用できません。\n\n次の開催に備えて、戦力を高めよう！");
			dialog.AddButton("OK", dialog.Close, "bule");
			return;
		}
		// The tutorial trigger fires before the scene change, and the current mypage data is
		// passed on so the next scene does not need to fetch it.
		TutorialController.Trigger("Entry");
		var context = new OpponentSelectionPvpSceneContext();
		context.MypageData = mContext.MypageData;
		SceneManager.ChangeScene<OpponentSelectionPvpSceneContext>("OpponentSelectionPvpScene", context, false);
	}

	private void OnTapRecord()
	{
		SoundManager.Play(SoundID.SE_0002);
		RecordWindow.Root.gameObject.SetActive(true);
		// Resets the scroll after activation so the list starts at the top each time it opens.
		RecordWindow.ScrollView.ResetPosition();
	}

	private void OnTapRecordClose()
	{
		SoundManager.Play(SoundID.SE_0002);
		RecordWindow.Root.gameObject.SetActive(false);
	}

	private void OnTapHelp()
	{
		SoundManager.Play(SoundID.SE_0002);
		// The page names and counts are passed as parallel arrays. When the slideshow finishes or
		// fails, Finally re-registers the lobby back callback.
		TutorialController.ShowSlideShowCombine(
			new string[] { "80-1", "81-1", "82-1" },
			new int[] { 7, 1, 1 }
		)
			.Finally(SetBackButtonCallback)
			.Subscribe();
	}

	/// <summary>
	/// Unlike entry, rewards are blocked only for status 3, so they stay reachable while results
	/// are being tallied.
	/// </summary>
	private void OnTapReward()
	{
		SoundManager.Play(SoundID.SE_0002);
		//大会開催期間外
		if (mContext.MypageData.pvp_status == 3)
		{
			var dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null, true).GetComponent<MessageDialog>();

			dialog.ModalCover.gameObject.SetActive(true);
			dialog.SetMessage("大会開催期間外", "現在は大会の開催期間外のため、本機能は使用できません。\n\n次の開催に備えて、戦力を高めよう！");
			dialog.AddButton("OK", dialog.Close, "bule");
			return;
		}
		// Opens from ranking data already in the context when present; otherwise it opens by
		// pvp_id.
		if (mContext.RankingData == null)
			PvpRewardDialog.Open(mContext.MypageData.pvp_id);
		else
			PvpRewardDialog.Open(mContext.RankingData);
	}

	private void OnTapRanking()
	{
		SoundManager.Play(SoundID.SE_0002);
		var context = new RankingSelectSceneContext();
		// Tells the ranking scene that it was opened from the PvP lobby.
		context.fromPVP = true;
		SceneManager.ChangeScene<RankingSelectSceneContext>("RankingSelectScene", context, false);
	}

	private void OnTapEditTeam()
	{
		SoundManager.Play(SoundID.SE_0002);
		TutorialController.Trigger("EditTeam");
		PartyEditPvpSceneContext context = new PartyEditPvpSceneContext(null, null, 0, 0);
		SceneManager.ChangeScene<PartyEditPvpSceneContext>("PartyEditPvpScene", context, false);
	}

	private void OnTapHistroy()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<CompetitionHistoryPvpSceneContext>("CompetitionHistoryPvpScene", new CompetitionHistoryPvpSceneContext(), false);
	}

	/// <summary>
	/// Back closes the record window if it is open; otherwise it leaves to My Page.
	/// </summary>
	private void SetBackButtonCallback()
	{
		CommonUI.BackButton.AddCallback(() =>
		{
			if (RecordWindow.Root.gameObject.activeSelf)
				OnTapRecordClose();
			else
				OnTapBack();
		});
	}

	/// <summary>
	/// Shows a navi message with its lock layer hidden. The returned disposable is what closes it.
	/// </summary>
	private IDisposable ShowMessage(string message)
	{
		return TutorialController.ShowMiddleNaviMessage(message, dialog =>
		{
			dialog.Lock.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Each message is wrapped in an observable that is only subscribed when Concat reaches it, so
	/// messages appear one at a time. Last reduces the result to a single signal after the final
	/// message closes.
	/// </summary>
	private IObservable<Unit> ShowMessageSequence(params string[] messages)
	{
		Func<string, IObservable<Unit>> showMessage = message =>
		{
			return Observable.Create<Unit>(observer =>
			{
				// Disposing the token fires OnNext and OnCompleted, letting Concat move on, and
				// also disposes the navi message added after it.
				var token = new CompositeDisposable();
				token.Add(Disposable.Create(() =>
				{
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
				}));
				token.Add(TutorialController.ShowMiddleNaviMessage(message, dialog =>
				{
					// The tap handler goes on the message's lock layer, so a tap anywhere on it
					// plays the sound and closes the message.
					var trigger = dialog.Lock.gameObject.AddComponent<UIEventTrigger>();
					EventDelegate.Set(trigger.onClick, () =>
					{
						SoundManager.Play(SoundID.SE_0002);
						token.Dispose();
					});
				}));
				return token;
			});
		};

		return messages
			.Select(x => showMessage(x))
			.Concat()
			.Last();
	}
}
