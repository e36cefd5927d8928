/*
 * Drives the shared footer. On every scene change it highlights the button for the new scene and
 * checks whether a defense schedule started since the last check; if so, it shows or clears the
 * alert from the server's recent info. It also caps the friend-request badge and provides tap
 * handlers that play a sound and change scene. OnDestroy releases the scene subscription made in
 * Awake.
 */
using UnityEngine;
using System;
using UniRx;
using UniLinq;
using Data;

/// <summary>
/// Footer
///
/// 共通フッタのロジック
/// </summary>
public class Footer : MonoBehaviour
{
	/// <summary>マイページスプライト</summary>
	public UIButton MypageButton;
	/// <summary>キャラクタースプライト</summary>
	public UIButton CharacterButton;
	/// <summary>みんなで決定せよボタン用スプライト</summary>
	public UIButton QuestButton;
	/// <summary>ガチャボタン用スプライト</summary>
	public UIButton GashaButton;
	/// <summary>ショップボタン用スプライト</summary>
	public UIButton ShopButton;
	/// <summary>フレンド</summary>
	public UIButton FriendButton;
	/// <summary>決闘アラート表示対象</summary>
	public UIWidget DefenseAlert;
	/// <summary>フレンドアラートバッジ</summary>
	public GameObject FriendBadge;
	/// <summary>フレンド承諾待ち人数ラベル</summary>
	public UILabel FriendBadgeLabel;

	/// <summary>
	/// Scene-change subscription made in Awake and disposed in OnDestroy.
	/// </summary>
	private IDisposable changeSceneSubscriber;
	/// <summary>
	/// Button currently shown as selected; null until a matching scene is entered.
	/// </summary>
	private UIButton currentButton;
	/// <summary>
	/// Lower bound of the window that CheckDefenseSchedule scans; moved forward to the current time
	/// on each scene change.
	/// </summary>
	private System.DateTime prevCheckTime;

	/// <summary>
	/// Awake
	///
	/// アプリケーション開始時に呼ばれる
	/// </summary>
	void Awake ()
	{
		this.prevCheckTime = WebAPI.Time.Now;
		this.changeSceneSubscriber = SceneManager.ChangeSceneEventDispatcher.Subscribe((string nextScene) => {
			UpdateOnButton(nextScene);
			CheckDefenseSchedule(nextScene);
		});

		DefenseAlert.gameObject.SetActive(false);
		// Starts with the badge hidden until a real count is supplied.
		UpdateFriendApprovingCount(0);
	}

	void UpdateOnButton (string nextScene)
	{
		var prevButton = currentButton;

		// Scene names not listed leave currentButton unchanged, so the last footer tab stays
		// highlighted on other scenes.
		switch (nextScene) {
		case "MypageScene":
			currentButton = MypageButton;
			break;
		case "CharacterMenuScene":
			currentButton = CharacterButton;
			break;
		case "QuestScene":
			currentButton = QuestButton;
			break;
		case "GashaScene":
			currentButton = GashaButton;
			break;
		case "ShopScene":
			currentButton = ShopButton;
			break;
		case "FriendScene":
			currentButton = FriendButton;
			break;
		}

		// Acts only on a change: the old button gets the plain sprite and its "hilight" child
		// depth 5, and the new one gets the "_on" sprite and depth 3.
		if (currentButton != prevButton) {
			if (prevButton != null) {
				prevButton.normalSprite = "mypage_footer_button_bg";
				prevButton.transform.FindChild("hilight").GetComponent<UIWidget>().depth = 5;
			}
			if (currentButton != null) {
				currentButton.normalSprite = "mypage_footer_button_bg_on";
				currentButton.transform.FindChild("hilight").GetComponent<UIWidget>().depth = 3;
			}
		}
	}

	void CheckDefenseSchedule (string nextScene)
	{
		var currentTime = WebAPI.Time.Now;
		// Both bounds are exclusive. With the previous check at 10:00 and now 10:05, a schedule
		// starting at 10:03 triggers a fetch, but one starting at exactly 10:00 or 10:05 does not.
		if (PlayerData.DefenseSchedule.Any(x => prevCheckTime < x.StartTime && x.StartTime < currentTime)) {
			var task = PlayerDataManager.GetInfo(PlayerDataManager.InfoKey.Recent);
			// The alert mirrors defense_area_flg from the response, so a fetch can also clear it.
			task.Subscribe(result => {
				if (result.mypage_info.recent_info.defense_area_flg) {
					SetDefenseAlert(true);
				}
				else {
					SetDefenseAlert(false);
				}
			});
		}
		// Updated even when no fetch happens, so each start time falls inside at most one check
		// window.
		prevCheckTime = currentTime;
	}

	public void SetDefenseAlert (bool enable)
	{
		DefenseAlert.gameObject.SetActive(enable);
	}

	void OnDestroy ()
	{
		if (changeSceneSubscriber != null) {
			changeSceneSubscriber.Dispose();
			changeSceneSubscriber = null;
		}
	}

	public void SetButtonsColliderEnabled (bool enable)
	{
		// Switches all six navigation buttons together; each one must have a Collider.
		foreach (var button in new UIButton [] {
			MypageButton, CharacterButton, QuestButton, GashaButton, ShopButton, FriendButton
		}) {
			button.GetComponent<Collider>().enabled = enable;
		}
	}

	public void UpdateFriendApprovingCount (int count)
	{
		// Zero or a negative count hides the badge; counts above 99 show as 99, so 150 displays
		// "99".
		if (count <= 0) {
			FriendBadge.SetActive(false);
		}
		else {
			if (count > 99) {
				count = 99;
			}
			FriendBadge.SetActive(true);
			FriendBadgeLabel.text = count.ToString();
		}
	}

	/// <summary>オンイベント: マイページ遷移ボタンタップ</summary>
	public void OnTapMypage ()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext());
	}

	/// <summary>オンイベント: キャラクタ遷移ボタンタップ</summary>
	public void OnTapCharacter ()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<CharacterMenuSceneContext>("CharacterMenuScene", new CharacterMenuSceneContext(null));
	}

	/// <summary>オンイベント: みんなで決定せよ遷移ボタンタップ</summary>
	public void OnTapQuest ()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), true);
	}

	/// <summary>オンイベント: ガチャ遷移ボタンタップ</summary>
	public void OnTapGasha ()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<GashaSceneContext>("GashaScene", new GashaSceneContext());
	}

	/// <summary>オンイベント: ショップ遷移ボタンタップ</summary>
	public void OnTapShop ()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<ShopSceneContext>("ShopScene", new ShopSceneContext());
	}

	/// <summary>オンイベント: フレンド遷移ボタンタップ</summary>
	public void onTapFriend ()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<FriendSceneContext>("FriendScene", new FriendSceneContext());
	}
}
