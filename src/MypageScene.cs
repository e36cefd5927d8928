/*
 * Builds the my-page home screen from the server response held in the scene context, then runs a
 * chain of presentations after loading. Init fills the friend and present badges, the PvP widget,
 * the background, the party and the banners. It then builds an observable flow: the bonus dialogs
 * from ShowBonusesRoutine when the context asks for them, then a one-time PvP unlock dialog, then
 * a voice line or a jump to the message box. Init returns at once, and the flow keeps running
 * afterwards. The dialogs share onTapCloseSubject, which OnTapCloseButton feeds, and SetContext
 * must run before Init because everything reads mContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using WebAPI.Gen;

public class MypageScene : MonoBehaviour, IScene, IScene<MypageSceneContext>
{
	/// <summary>
	/// Static, so it survives leaving and re-entering this scene; it holds the present count seen
	/// at the last voice check and is written only in the present-count branch of Init's final
	/// step.
	/// </summary>
	private static int oldPresentCount = 0;

	#region UI Field
	public UITexture Background;

	public GameObject PresentBadge;
	public UILabel PresentBadgeLabel;

	public MypagePartyView PartyView;
	public MypageStatusView StatusView;
	public MypageBannerView BannerView;

	[Serializable]
	public class TitleBonusDialog
	{
		public GameObject Prefab;
		public UILabel Label;
		public Transform ItemBg;
		public UITexture Texture;
		public UISprite ItemSprite;
		public CharacterCardIcon CardIcon;
	}
	public TitleBonusDialog titleBonusDialog;

	[Serializable]
	public class LoginBonusDialog
	{
		public GameObject Prefab;
		public UILabel DayLabel;
		public UILabel Label;
		public LoginBonusStamp StampPrefab;
		public Transform[] Stamps;
	}
	public LoginBonusDialog loginBonusDialog;

	[Serializable]
	public class SupportDialog
	{
		public GameObject Prefab;
		public UILabel Label;
	}
	public SupportDialog supportDialog;

	[Serializable]
	public class PVPUI
	{
		public UISprite StatusOpenIcon;
		public UISprite StatusEndIcon;
		public UISprite StatusReadyIcon;
		public Animator ActiveAnimator;
		public Transform NextIcon;
		public UILabel DateLabel;
		public Transform Badge;
		public UILabel BadgeLabel;
	}
	public PVPUI pvpUI;
	#endregion

	public MessageDialog MessageDialogPrefab;
	public Transform PVPUnlockDialogPrefab;
	
	private MypageSceneContext mContext;
	/// <summary>
	/// Carries close-button taps from OnTapCloseButton to whichever bonus dialog ShowBonusesRoutine
	/// is currently waiting on.
	/// </summary>
	private Subject<Unit> onTapCloseSubject = new Subject<Unit>();

    GameObject IScene.gameObject
    {
        get { return this.gameObject; }
    }


	public void SetContext(MypageSceneContext context)
	{
		mContext = context;
	}

	/// <summary>
	/// Everything up to the flow runs synchronously in the first step; the trailing yield break
	/// means the caller sees Init finish before any dialog in the flow has been shown or closed.
	/// </summary>
	public IEnumerator Init()
	{
		SoundManager.Play(SoundID.BGM_0002);

		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.Footer.gameObject.SetActive(true);
		CommonUI.Instance.Footer.UpdateFriendApprovingCount(mContext.mypageInfoResponse.mypage_info.recent_info.friend_approving_count);

		MakeDebugMenuButton();

		// A count of zero hides the badge; any other count shows it with the number as text.
		if (mContext.mypageInfoResponse.mypage_info.recent_info.present_count == 0)
		{
			PresentBadge.SetActive(false);
		}
		else
		{
			PresentBadge.SetActive(true);
			PresentBadgeLabel.text = mContext.mypageInfoResponse.mypage_info.recent_info.present_count.ToString();
		}

		// With no PvP info, every status icon, the animator, the date text and the AP badge are
		// cleared; the next icon is left as it was.
		if (mContext.mypageInfoResponse.mypage_info.pvp_info == null)
		{
			pvpUI.StatusOpenIcon.gameObject.SetActive(false);
			pvpUI.StatusEndIcon.gameObject.SetActive(false);
			pvpUI.StatusReadyIcon.gameObject.SetActive(false);
			pvpUI.ActiveAnimator.enabled = false;
			pvpUI.DateLabel.text = string.Empty;
			pvpUI.Badge.gameObject.SetActive(false);
		}
		else
		{
			var pvpInfo = mContext.mypageInfoResponse.mypage_info.pvp_info;
			// Status 1 lights the open icon and the animation, 2 the end icon and 3 the ready
			// icon; any status outside 1 to 3 lights none of them.
			pvpUI.StatusOpenIcon.gameObject.SetActive(pvpInfo.pvp_status == 1);
			pvpUI.StatusEndIcon.gameObject.SetActive(pvpInfo.pvp_status == 2);
			pvpUI.StatusReadyIcon.gameObject.SetActive(pvpInfo.pvp_status == 3);
			pvpUI.ActiveAnimator.enabled = pvpInfo.pvp_status == 1;
			pvpUI.NextIcon.gameObject.SetActive(pvpInfo.pvp_status == 2 || pvpInfo.pvp_status == 3);
			if (pvpInfo.pvp_status == 1)
			{
				pvpUI.DateLabel.text = pvpInfo.end_date.ToString("MM月dd日HH:mmまで");
			}
			else if (pvpInfo.pvp_status == 2 || pvpInfo.pvp_status == 3)
			{
				// For status 2 or 3 the start date is shown only while it is still ahead of server
				// time; once it has passed, the next icon and the whole date label are hidden
				// instead.
				if (pvpInfo.start_date > WebAPI.Time.Now)
				{
					pvpUI.DateLabel.text = pvpInfo.start_date.ToString("MM月dd日HH:mm予定");
				}
				else
				{
					pvpUI.NextIcon.gameObject.SetActive(false);
					pvpUI.DateLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				pvpUI.DateLabel.text = string.Empty;
			}

			// The AP badge appears only in status 1 with at least one point; for example pvp_ap 3
			// shows "3", while pvp_ap 0 hides the badge.
			if (pvpInfo.pvp_status == 1 && pvpInfo.pvp_ap >= 1)
			{
				pvpUI.Badge.gameObject.SetActive(true);
				pvpUI.BadgeLabel.text = pvpInfo.pvp_ap.ToString();
			}
			else
			{
				pvpUI.Badge.gameObject.SetActive(false);
			}
		}

		// 背景読み込み
		Background.mainTexture = mContext.assets.Get(mContext.GetMypageBackgroundPath()) as Texture;
		
		// パーティ情報の生成
		{
			var member = PlayerData.Status.GetMainParty().GetMembers();

			PartyView.Init(mContext.assets, member, StatusView);
			BannerView.Init(mContext);
		}

		// ログインボーナス演出 と PVP解放演出 
		IObservable<Unit> flow;

		// ToObservable runs the coroutine and emits a single Unit when it finishes, so the next
		// stage waits for every bonus dialog to close; otherwise a single immediate Unit starts
		// that stage straight away.
		if (mContext.callLoginBonus)
		{
			var bonus = ShowBonusesRoutine().ToObservable();
			flow = bonus;
		}
		else
		{
			flow = Observable.Return(Unit.Default);
		}

		// SelectMany subscribes the Create body once per upstream Unit, so the PvP unlock check
		// runs only after the bonus stage has emitted, not when Init builds the chain.
		flow
			.SelectMany(Observable.Create<Unit>(observer => {
				// PVP解禁演出
				if (!TutorialController.IsFinished(TutorialFlag.UnlockPVP) &&
					mContext.mypageInfoResponse.mypage_info.pvp_info != null &&
					mContext.mypageInfoResponse.mypage_info.pvp_info.unlock_condition == 1)
				{
					// The tutorial flag is sent in the background with a loading indicator that
					// Finally removes on success or error; the dialog opens without waiting for
					// the send.
					var loading = CommonUI.ShowLoadingIndicator(false);
					TutorialController.SendFinishFlag(TutorialFlag.UnlockPVP)
						.Finally(loading.Dispose)
						.Subscribe(__ => { }, SceneManager.ErrorHandler);

					// The flow moves on only when the dialog's close callback fires, which emits
					// the Unit and completes; returning Disposable.Empty means unsubscribing does
					// not close the dialog.
					var dialog = CommonUI.OpenDialog(PVPUnlockDialogPrefab.gameObject, () => {
						observer.OnNext(Unit.Default);
						observer.OnCompleted();
					});
					var button = dialog.GetComponentInChildren<UIButton>();
					EventDelegate.Set(button.onClick, () => {
						SoundManager.Play(SoundID.SE_0002);
						dialog.gameObject.SetActive(false);
					});
					return Disposable.Empty;
				}
				observer.OnNext(Unit.Default);
				observer.OnCompleted();
				return Disposable.Empty;
			}))
			.Subscribe(_ => {
				// Nothing here runs until the end-comment tutorial is finished. Checks run in
				// priority order. Unread information (the login update's new flag, counted only on
				// a login-bonus visit, or the my-page flag) plays a voice and opens the message
				// box. Otherwise the defense-area flag plays its voice, and otherwise presents are
				// checked.
				if (TutorialController.IsFinished(TutorialFlag.EndComment))
				{
					if ((mContext.callLoginBonus && mContext.loginUpdateAPI.result.new_information_flg == 1)
						|| mContext.mypageInfoResponse.mypage_info.recent_info.information_flg == 1)
					{
						SoundManager.Play(SystemVoiceID.v_005_003_003, true, 1);
						SceneManager.ChangeScene<MessageBoxSceneContext>("MessageBoxScene", new MessageBoxSceneContext(), false);
					}
					else if (mContext.mypageInfoResponse.mypage_info.recent_info.defense_area_flg)
					{
						SoundManager.Play(SystemVoiceID.v_005_003_002, true, 1);
					}
					else if (mContext.mypageInfoResponse.mypage_info.recent_info.present_count > 0)
					{
						// The voice plays only when presents rose since the last check: a stored 3
						// then 5 plays, a stored 3 then 3 stays silent. The stored value is
						// updated either way.
						if (mContext.mypageInfoResponse.mypage_info.recent_info.present_count > oldPresentCount)
							SoundManager.Play(SystemVoiceID.v_005_003_001, true, 1);
						oldPresentCount = mContext.mypageInfoResponse.mypage_info.recent_info.present_count;
					}
				}
			}, ex => {
				SceneManager.ErrorHandler(ex);
			});

		yield break;
	}

	void MakeDebugMenuButton()
	{
	}
	
	#region EventDriven
	/// <summary>
	/// Wired to the dialogs' close buttons; when no bonus dialog is waiting, the tap has no
	/// subscriber and is dropped.
	/// </summary>
	public void OnTapCloseButton()
	{
		onTapCloseSubject.OnNext(Unit.Default);
	}
	#endregion

	/// <summary>
	/// Shows up to three dialogs in a fixed order (title bonus, login bonus, support reward), each
	/// only when its data exists. It waits frame by frame for each dialog's close callback before
	/// moving to the next.
	/// </summary>
	IEnumerator ShowBonusesRoutine()
	{
		if (mContext.TitleBonusInfo != null)
		{
			titleBonusDialog.Label.text = string.Format("[f8f06d]{0}[-]を[f8f06d]{1}個[-]プレゼントしました。\nプレゼントボックスから受け取ってください。", mContext.TitleBonusInfo.GetName(), mContext.TitleBonusInfo.num);
			// All four display widgets are hidden first so only those the category switch turns
			// back on are visible; a category outside the switch leaves just the text.
			titleBonusDialog.ItemBg.gameObject.SetActive(false);
			titleBonusDialog.Texture.gameObject.SetActive(false);
			titleBonusDialog.ItemSprite.gameObject.SetActive(false);
			titleBonusDialog.CardIcon.gameObject.SetActive(false);
			switch (mContext.TitleBonusInfo.category)
			{
				case BonusCategory.Gem:
					titleBonusDialog.ItemBg.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.spriteName = "kijuseki_ef_icon";
					break;
				case BonusCategory.HeartItem: // スタミナハート
					titleBonusDialog.ItemBg.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.spriteName = "guard_icon";
					break;
				case BonusCategory.CharaCard:
					titleBonusDialog.CardIcon.gameObject.SetActive(true);
					titleBonusDialog.CardIcon.SetCard(mContext.TitleBonusInfo.cardInfo, mContext.assets.Get(mContext.TitleBonusInfo.GetImagePath()) as Texture);
					break;
				case BonusCategory.Special:
					titleBonusDialog.ItemBg.gameObject.SetActive(true);
					titleBonusDialog.Texture.gameObject.SetActive(true);
					titleBonusDialog.Texture.mainTexture = mContext.assets.Get(mContext.TitleBonusInfo.GetImagePath()) as Texture;
					break;
				case BonusCategory.Coin:
					titleBonusDialog.ItemBg.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.spriteName = "coin_icon";
					break;
				case BonusCategory.CharaExp:
					titleBonusDialog.ItemBg.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.gameObject.SetActive(true);
					titleBonusDialog.ItemSprite.spriteName = "charaexp_icon";
					break;
			}

			// ダイアログを開く
			bool closed = false;
			var dialog = CommonUI.OpenDialog(titleBonusDialog.Prefab, () => { closed = true; });
			// Take(1) answers a single close tap by playing the sound and hiding the dialog; the
			// using block drops the subscription once the close callback has set closed, so later
			// taps do not reach this dialog.
			using (onTapCloseSubject.Take(1).Subscribe(_ => {
				SoundManager.Play(SoundID.SE_0002);
				dialog.SetActive(false);
			}))
			{
				while (!closed)
				{
					yield return null;
				}
			}
		}

		if (mContext.LoginBonusInfo != null)
		{
			// now_days counts from 1 while LoginBonusInfo is indexed from 0, so day 3 reads entry
			// 2; the stamps receive the same 0-based current day.
			int currentDay = mContext.loginUpdateAPI.result.login_bonus_info.now_days;
			MypageSceneContext.BonusInfo currentInfo = mContext.LoginBonusInfo[currentDay - 1];

			loginBonusDialog.DayLabel.text = string.Format("通算[f8f06d]{0}[-]日目", currentDay);
			loginBonusDialog.Label.text = string.Format("[f8f06d]{0}[-]を[f8f06d]{1}{2}[-]プレゼントしました。\nプレゼントボックスから受け取ってください。", currentInfo.GetName(), currentInfo.num, currentInfo.GetUnitName());
			loginBonusDialog.StampPrefab.gameObject.SetActive(false);
			// One stamp is cloned from the hidden template under each slot in Stamps, and slot i
			// shows LoginBonusInfo[i], so the list needs at least as many entries as there are
			// slots.
			foreach (int i in Enumerable.Range(0, loginBonusDialog.Stamps.Length))
			{
				var stamp = NGUITools.AddChild(loginBonusDialog.Stamps[i].gameObject, loginBonusDialog.StampPrefab.gameObject).GetComponent<LoginBonusStamp>();
				stamp.Init(i, currentDay - 1, mContext.LoginBonusInfo[i], mContext.assets);
			}

			bool closed = false;
			SoundManager.Play(SystemVoiceID.v_005_010_001); // ログインボーナス
			var dialog = CommonUI.OpenDialog(loginBonusDialog.Prefab, () => { closed = true; });
			using (onTapCloseSubject.Take(1).Subscribe(_ => {
				SoundManager.Play(SoundID.SE_0002);
				dialog.SetActive(false);
			}))
			{
				while (!closed)
				{
					yield return null;
				}
			}
		}
		// Shown only when the support-bonus call exists, returned no error and reported at least
		// one support; this dialog waits only on its own close callback, not on onTapCloseSubject.
		if (mContext.supportBonusAPI != null && mContext.supportBonusAPI.error == null && mContext.supportBonusAPI.result.total_support_count > 0)
		{
			supportDialog.Label.text = string.Format("他部隊のサポートを\n[f8f06d]{0}回[-]しましたので、キャラEXPが\nプレゼントボックスに\n[f8f06d]{1}[-]付与されました。", mContext.supportBonusAPI.result.total_support_count, mContext.supportBonusAPI.result.total_support_bonus);

			bool closed = false;
			SoundManager.Play(SystemVoiceID.v_005_010_002); // サポート報酬
			var dialog = CommonUI.OpenDialog(supportDialog.Prefab, () => { closed = true; });
			while (!closed)
			{
				yield return null;
			}
		}
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	/// <summary>
	/// Releases the assets the context loaded for this scene; Unload does nothing, so this is where
	/// they are freed.
	/// </summary>
	public IEnumerator Dispose()
	{
		mContext.assets.Dispose();
		yield break;
	}

	#region UI Callback
	public void OnTapOthersMenu()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("MenuScene");
	}

	public void OnTapRecordMenu()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("RecordMenuScene");
	}

	public void OnTapPresentBox()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<PresentBoxSceneeContext>("PresentBoxScene", new PresentBoxSceneeContext(), false);
	}
	
	public void OnTapLobby()
	{
		SoundManager.Play(SoundID.SE_0002);
		// With no PvP info, as in Init, the mode is treated as locked.
		if (mContext.mypageInfoResponse.mypage_info.pvp_info == null || mContext.mypageInfoResponse.mypage_info.pvp_info.unlock_condition == 0)
		{
			var dlg = CommonUI.OpenDialog(MessageDialogPrefab.gameObject, null).GetComponent<MessageDialog>();
			dlg.SetMessage("モードロック中", "「日本帝鬼軍・特務演習」モードは、ストーリークエスト「新宿防衛編」の第３章（難易度：通常）をクリアすることでアンロックされます。");
			dlg.AddButton("OK", dlg.Close, "bule");
		}
		else
		{
			// Unlocked PvP goes straight to the lobby scene.
			SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), false);
		}
	}
	#endregion
}
