// Stand-in for the engine player: one run of the game. It starts the stand-in game server unless
// one is named, points AppInfo at it, loads BootScene, runs frames, and answers the typed
// commands: scenes, show, tap, type, back, wait, maintenance, quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
	public class Session : MarshalByRefObject, IDisposable
	{
		public const float FrameSeconds = 1f / 30f;
		public int FrameMilliseconds { get { return (int)(FrameSeconds * 1000); } }

		public GameServer.Server Server { get; private set; }
		public bool Quit { get; private set; }

		readonly string apiServer, storageServer;
		readonly List<string> errors = new List<string>();

		public Session(string server, string dataDirectory)
		{
			Player.DataDirectory = Path.GetFullPath(dataDirectory);
			Directory.CreateDirectory(Player.DataDirectory);
			if (server == null)
			{
				Server = new GameServer.Server();
				// The server keeps its players beside the game's data, so a later run with the same data logs in again.
				Server.StateFile = Path.Combine(Player.DataDirectory, "server.dat");
				Server.Start();
				apiServer = Server.ApiUrl;
				storageServer = Server.StorageUrl;
			}
			else
			{
				apiServer = server.TrimEnd('/') + "/api";
				storageServer = server.TrimEnd('/') + "/storage";
			}
			UnityEngine.Debug.Logged = (level, e) =>
			{
				if (e != null) lock (errors) errors.Add(e.GetType().Name + ": " + e.Message);
			};
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Boot()
		{
			// The boot loads the notes scene as "StartupNotesScene"; its class is StartupNoteScene.
			Scenes.Registered["StartupNotesScene"] = typeof(StartupNoteScene);
			Scenes.Built += (name, root) =>
			{
				// The CommonUI scene file holds the immersive-mode plug-in's component.
				if (name == "CommonUI") root.AddComponent<ImmersiveModeEnabler>();
				// The CommonUI scene file hooks the footer's buttons to the footer's handlers.
				if (name == "CommonUI")
				{
					var footer = root.GetComponentInChildren<Footer>(true);
					EventDelegate.Add(footer.MypageButton.onClick, footer.OnTapMypage);
					EventDelegate.Add(footer.CharacterButton.onClick, footer.OnTapCharacter);
					EventDelegate.Add(footer.QuestButton.onClick, footer.OnTapQuest);
					EventDelegate.Add(footer.GashaButton.onClick, footer.OnTapGasha);
					EventDelegate.Add(footer.ShopButton.onClick, footer.OnTapShop);
					EventDelegate.Add(footer.FriendButton.onClick, footer.onTapFriend);
				}
				// The home scene file's party view holds five member pictures, and five items in its
				// scroll content whose places they follow, laid out by its wrap content at its start.
				if (name == "MypageScene")
				{
					var party = root.GetComponent<MypageScene>().PartyView;
					for (int i = 0; i < 5; i++)
					{
						party.MemberTextures.Add(Scenes.AddFilledChild<UITexture>(party, "MemberTexture" + i));
						party.ScrollObjects.Add(Scenes.AddFilledChild<Transform>(party.ScrollContent, "Member" + i).gameObject);
					}
					party.ScrollContent.GetComponent<UIWrapContent>();
				}
				// The quest scene file names its three area wheels as the scene looks them up and gives
				// each five area banners, the middle one the centre banner shown first; it gives the
				// confirm page its doping item button, the map twelve spots, one a chapter of the story
				// (the Nagoya lock names chapter 12), and the map's line a sprite. It holds the
				// background picture (a texture) and the map's character, which the code finds by
				// their class.
				if (name == "QuestScene")
				{
					Scenes.AddFilledChild<QuestBackground>(root.transform, "Background").GetComponent<UITexture>();
					Scenes.AddFilledChild<QuestMapCharacter>(root.transform, "MapCharacter");
					var map = root.GetComponentInChildren<QuestMap>(true);
					var spots = new QuestMapParts[12];
					for (int i = 0; i < spots.Length; i++) spots[i] = Scenes.AddFilledChild<QuestMapParts>(map, "MapSpot" + (i + 1));
					FieldOf(map, "Parts").SetValue(map, spots);
					((GameObject)FieldOf(map, "LinePrefab").GetValue(map)).GetComponent<UISprite>();
					foreach (var wheel in root.GetComponentsInChildren<QuestScrollWheel>(true))
					{
						wheel.name = "AreaSelection" + wheel.name.Replace("QuestWheel", "");
						var center = (QuestAreaBanner)FieldOf(wheel, "InitActiveBanner").GetValue(wheel);
						FieldOf(center, "IsCenter").SetValue(center, true);
						var banners = new QuestAreaBanner[5];
						for (int i = 0; i < banners.Length; i++)
						{
							banners[i] = i == 2 ? center : Scenes.AddFilledChild<QuestAreaBanner>(wheel, "AreaBanner" + i);
						}
						FieldOf(wheel, "Banners").SetValue(wheel, banners);
					}
					// The ranking button is a button of its own.
					var rankingButton = (GameObject)FieldOf(root.GetComponentInChildren<QuestEventButton>(true), "RankingButton").GetValue(root.GetComponentInChildren<QuestEventButton>(true));
					rankingButton.AddComponent<UIButton>();
					rankingButton.AddComponent<QuestRankingButton>();
					// The vampire call button's gray sprite (the host's name), and the stage list's request button a button.
					var vampire = root.GetComponentInChildren<QuestVampireMakie>(true);
					FieldOf(vampire, "GraySpriteName").SetValue(vampire, "button_vampire_call_gray");
					((QuestRequestButton)FieldOf(root.GetComponentInChildren<QuestStageList>(true), "RequestButton").GetValue(root.GetComponentInChildren<QuestStageList>(true))).gameObject.AddComponent<UIButton>();
					// The support selection screen finds the quest tutorial by this name.
					root.GetComponentInChildren<QuestTutorialController>(true).name = "Tutorial";
					// The stage banners' scroll view is a part of the stage list.
					var stageList = root.GetComponentInChildren<QuestStageList>(true);
					root.GetComponentInChildren<QuestScrollView>(true).transform.parent = stageList.transform;
					// The field effect dialog's rows: three (the host's choice).
					var effectDialog = stageList.QuestFieldEffectDialogPrefab;
					for (int i = 0; i < 3; i++)
					{
						var row = Scenes.AddFilledChild<Transform>(effectDialog, "EffectBanner" + i);
						effectDialog.Banners.Add(new QuestFieldEffectDialog.EffectBanner { DisplayRoot = row, NameLabel = Scenes.AddFilledChild<UILabel>(row, "NameLabel"), TextLabel = Scenes.AddFilledChild<UILabel>(row, "TextLabel") });
					}
					// The stage banner prefab leaves the parts that the stage list hands each copy empty.
					var stageBanner = ((GameObject)FieldOf(stageList, "QuestBannerPrefab").GetValue(stageList)).GetComponent<QuestBanner>();
					foreach (var part in new[] { stageBanner.Confirm.gameObject, stageBanner.StageList.gameObject, stageBanner.QuestObject })
					{
						part.SetActive(false);
						part.transform.parent = null;
						UnityEngine.Object.DestroyImmediate(part);
					}
					stageBanner.Confirm = null;
					stageBanner.StageList = null;
					stageBanner.QuestObject = null;
					// Its button is the banner itself, which gets the button's OnClick message.
					var bannerButton = (UIButton)FieldOf(stageBanner, "mButton").GetValue(stageBanner);
					bannerButton.gameObject.SetActive(false);
					bannerButton.transform.parent = null;
					FieldOf(stageBanner, "mButton").SetValue(stageBanner, stageBanner.gameObject.AddComponent<UIButton>());
					var confirm = root.GetComponentInChildren<QuestConfirm>(true);
					FieldOf(confirm, "DopingButtons").SetValue(confirm, new[] { Scenes.AddFilledChild<QuestItemButton>(confirm, "DopingButton") });
					// The item buttons take a tap or a long press.
					foreach (var itemButton in confirm.GetComponentsInChildren<QuestItemButton>(true)) itemButton.gameObject.AddComponent<QuestLongPress>();
					// A party page's light dot is a sprite.
					((GameObject)FieldOf(confirm, "LightPrefab").GetValue(confirm)).AddComponent<UISprite>();
					// A party member's card icon, filled as its prefab is (deeper than scene filling goes).
					var troops = ((GameObject)FieldOf(confirm, "BannerPrefab").GetValue(confirm)).GetComponent<QuestTroopsBanner>();
					var member = ((GameObject)FieldOf(troops, "MemberPrefab").GetValue(troops)).GetComponent<QuestTroopsMember>();
					FieldOf(member, "CardIconPrefab").SetValue(member, Scenes.AddFilledChild<CharacterCardIcon>(root.transform, "CardIconPrefab").gameObject);
					// The confirm page (Target), hidden until a stage opens it, holds the panel's parts and its
					// back handler, with the stage list's page that it shows again.
					var confirmPage = (GameObject)FieldOf(confirm, "Target").GetValue(confirm);
					foreach (var part in confirm.transform.Cast<Transform>().Where(t => t != confirmPage.transform).ToList()) part.parent = confirmPage.transform;
					confirmPage.SetActive(false);
					var confirmReturn = confirmPage.AddComponent<QuestConfirmReturn>();
					FieldOf(confirmReturn, "Quest").SetValue(confirmReturn, FieldOf(stageList, "Quest").GetValue(stageList));
					FieldOf(confirmReturn, "Confirm").SetValue(confirmReturn, confirm);
				}
				// The limit break scene holds five material slots and a skill level gauge of four steps.
				if (name == "LimitBreakScene")
				{
					var limitBreak = root.GetComponent<LimitBreakScene>();
					limitBreak.FeedCards = Enumerable.Range(1, 5).Select(i => Scenes.AddFilledChild<PlayerCardIcon>(root.transform, "FeedCard" + i)).ToArray();
					limitBreak.SkillLevelGauge = Enumerable.Range(1, 4).Select(i => Scenes.AddFilledChild<UISprite>(root.transform, "SkillLevelGauge" + i)).ToArray();
				}
				// The limit break movie's animator controller: the success frame waits for a tap, which
				// closes it, or goes on to the skill cut-in when the skill opened; the failure frame
				// closes on a tap.
				if (name == "LimitBreakMovieScene")
				{
					var transitions = root.GetComponent<LimitBreakMovieScene>().LimitBreakAnimator.transitions;
					transitions["LimitBreakSuccess"] = "Waiting";
					transitions["Waiting/TapScreen"] = "End";
					transitions["Waiting/TapScreen/SkillOpen"] = "SkillOpen";
					transitions["LimitBreakFailure/TapScreen"] = "End";
				}
				// The collection scene's card prefab holds its entry's parts (icon, number, question mark).
				if (name == "CollectionScene") ((GameObject)FieldOf(root.GetComponent<CollectionScene>(), "CardPrefab").GetValue(root.GetComponent<CollectionScene>())).GetComponent<CollectionListCard>();
				// The character and collection scenes' card icons (and their prefabs) hold the party, PvP party, lock
				// and new markers' sprites; their dialogs are hidden templates.
				if (name.StartsWith("CharacterList") || name.StartsWith("CharacterGrow") || name.StartsWith("CharacterSell") || name.StartsWith("LimitBreak") || name == "CollectionScene")
				{
					foreach (var dialog in root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Name.EndsWith("Dialog"))) dialog.gameObject.SetActive(false);
					var icons = root.GetComponentsInChildren<PlayerCardIcon>(true).ToList();
					foreach (var field in root.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetFields().Select(f => f.GetValue(c))))
					{
						if (field is PlayerCardIcon) icons.Add((PlayerCardIcon)field);
					}
					foreach (var icon in icons)
					{
						icon.PartyIcon.spriteName = "party_icon";
						icon.PvpPartyIcon.spriteName = "pvp_party_icon";
						icon.LockIcon.spriteName = "lock_icon";
						icon.NewIcon.spriteName = "new_icon";
						foreach (var marker in new[] { icon.PartyIcon, icon.PvpPartyIcon, icon.LockIcon, icon.NewIcon }) marker.gameObject.SetActive(false);
					}
				}
				// The card detail scene's camera is an object of its own under its UI root. The spec,
				// skill and description tabs' parts are in their panels, hidden in the detail panel
				// until a tab opens; the skill tab marks the card's skill level at one of four places.
				if (name == "CharacterDetailScene")
				{
					Scenes.AddFilledChild<UICamera>(root.transform, "Camera");
					var detail = root.GetComponent<CharacterDetailScene>();
					var tabs = new Dictionary<object, Transform> { { detail.Spec, detail.SpecPanel }, { detail.Skill, detail.SkillPanel }, { detail.Description, detail.DescriptionPanel } };
					foreach (var tab in tabs)
					{
						foreach (var part in tab.Key.GetType().GetFields().Select(f => f.GetValue(tab.Key)).OfType<Component>()) part.transform.parent = tab.Value;
						tab.Value.parent = detail.DetailPanel;
						tab.Value.gameObject.SetActive(false);
					}
					detail.DetailPanel.gameObject.SetActive(false);
					for (int i = 1; i <= 4; i++) detail.Skill.SelectTransforms.Add(Scenes.AddFilledChild<Transform>(detail.Skill.SelectBg, "SkillLevel" + i));
				}
				// The PvP lobby's scene file holds the record window's row (its caption and label under
				// the row) and, hidden, the window, the league change panel (with its close button and
				// the two leagues' names)
				// and the tutorial's entry notice.
				if (name == "LobbyPvpScene")
				{
					var lobby = root.GetComponent<LobbyPvpScene>();
					var record = FieldOf(lobby, "RecordWindow").GetValue(lobby);
					var node = (Transform)FieldOf(record, "NodeRoot").GetValue(record);
					((UILabel)FieldOf(record, "NodeCaption").GetValue(record)).transform.parent = node;
					((UILabel)FieldOf(record, "NodeLabel").GetValue(record)).transform.parent = node;
					((Transform)FieldOf(record, "Root").GetValue(record)).gameObject.SetActive(false);
					var panel = (Animator)FieldOf(lobby, "RankChangeEffectAnimator").GetValue(lobby);
					Scenes.AddFilledChild<UIButton>(panel, "RankChangeClose");
					FieldOf(lobby, "PrevRankLabels").SetValue(lobby, new[] { Scenes.AddFilledChild<UILabel>(panel, "PrevRank") });
					FieldOf(lobby, "CurrentRankLabels").SetValue(lobby, new[] { Scenes.AddFilledChild<UILabel>(panel, "CurrentRank") });
					panel.gameObject.SetActive(false);
					var tutorial = FieldOf(lobby, "Tutorial").GetValue(lobby);
					((UIWidget)FieldOf(tutorial, "FinishEntry").GetValue(tutorial)).gameObject.SetActive(false);
				}
				// The PvP team edit's dialogs are hidden templates in its scene file; the leader dialog
				// holds the five members' icons. The member grid is the scene's own, not a part of
				// the member column prefab.
				if (name == "PartyEditPvpScene")
				{
					var edit = root.GetComponent<PartyEditPvpScene>();
					var dialogs = FieldOf(edit, "Dialogs").GetValue(edit);
					foreach (var field in dialogs.GetType().GetFields()) ((Component)field.GetValue(dialogs)).gameObject.SetActive(false);
					var leader = (SelectPartyLeaderDialog)dialogs.GetType().GetField("SelectLeader").GetValue(dialogs);
					leader.Members = new PlayerCardIcon[5];
					for (int i = 0; i < 5; i++)
					{
						leader.Members[i] = Scenes.AddFilledChild<PlayerCardIcon>(leader, "Member" + i);
						leader.Members[i].CardIcon = CardIcon(leader.Members[i]);
					}
					var members = FieldOf(edit, "Members").GetValue(edit);
					var column = (PartyEditPvpSceneMemberColumn)members.GetType().GetField("MemberColumnPrefab").GetValue(members);
					column.Icon.CardIcon = CardIcon(column.Icon);
					members.GetType().GetField("Grid").SetValue(members, Scenes.AddFilledChild<UIGrid>(edit, "MemberGrid"));
				}
				// The PvP band select's scene file holds the five member icons and the leader mark's five places.
				if (name == "PartyBandSelectPvpScene")
				{
					var band = root.GetComponent<PartyBandSelectPvpScene>();
					band.MemberCards = new PlayerCardIcon[5];
					band.LeaderMarkPositions = new Transform[5];
					for (int i = 0; i < 5; i++)
					{
						band.MemberCards[i] = Scenes.AddFilledChild<PlayerCardIcon>(band, "Member" + i);
						band.LeaderMarkPositions[i] = Scenes.AddFilledChild<Transform>(band, "LeaderPlace" + i);
					}
				}
				// The rival selection's scene file holds the party's five members (an icon and a
				// leader mark each), the rival banner's card icon, the rivals' own grid and, hidden, its
				// dialogs.
				if (name == "OpponentSelectionPvpScene")
				{
					var selection = root.GetComponent<OpponentSelectionPvpScene>();
					var field = FieldOf(selection, "Members");
					var members = Array.CreateInstance(field.FieldType.GetElementType(), 5);
					for (int i = 0; i < 5; i++)
					{
						var member = Activator.CreateInstance(field.FieldType.GetElementType());
						var icon = Scenes.AddFilledChild<PlayerCardIcon>(selection, "Member" + i);
						icon.CardIcon = CardIcon(icon);
						member.GetType().GetField("Icon").SetValue(member, icon);
						member.GetType().GetField("LeaderMark").SetValue(member, Scenes.AddFilledChild<Transform>(icon, "LeaderMark"));
						members.SetValue(member, i);
					}
					field.SetValue(selection, members);
					var rivals = FieldOf(selection, "Rivals").GetValue(selection);
					var banner = (OpponentSelectionBanner)rivals.GetType().GetField("BannerPrefab").GetValue(rivals);
					banner.Icon.CardIcon = CardIcon(banner.Icon);
					rivals.GetType().GetField("Grid").SetValue(rivals, Scenes.AddFilledChild<UIGrid>(selection, "RivalGrid"));
					var dialogs = FieldOf(selection, "Dialogs").GetValue(selection);
					foreach (var dialog in dialogs.GetType().GetFields()) ((Component)dialog.GetValue(dialogs)).gameObject.SetActive(false);
				}
				// The PvP history's banner template is a history banner holding the leader's card icon.
				if (name == "CompetitionHistoryPvpScene")
				{
					var history = root.GetComponent<CompetitionHistoryPvpScene>();
					var banner = Scenes.AddFilledChild<CompetitionHistoryBanner>(history, "Banner");
					var icon = Scenes.AddFilledChild<PlayerCardIcon>(banner, "LeaderIcon");
					icon.CardIcon = CardIcon(icon);
					FieldOf(history, "BannerPrefab").SetValue(history, banner.gameObject);
				}
				// The settings scene file gives each of its sliders a background sprite, and hooks the
				// BGM slider's change to OnChangeBgm (the code hooks the others).
				if (name == "SettingScene")
				{
					foreach (var slider in root.GetComponentsInChildren<UISlider>(true)) slider.backgroundWidget = Scenes.AddFilledChild<UISprite>(slider, "Background");
					var setting = root.GetComponent<SettingScene>();
					EventDelegate.Add(((UISlider)FieldOf(setting, "bgmSlider").GetValue(setting)).onChange, setting.OnChangeBgm);
				}
				// The menu scene file's benefit and invite entries are buttons that open their screens.
				if (name == "MenuScene")
				{
					var menu = root.GetComponent<MenuScene>();
					EventDelegate.Add(((GameObject)FieldOf(menu, "benefitMenu").GetValue(menu)).AddComponent<UIButton>().onClick, menu.OnTapBenefit);
					EventDelegate.Add(((GameObject)FieldOf(menu, "friendInviteMenu").GetValue(menu)).AddComponent<UIButton>().onClick, menu.OnTapFriendInvite);
				}
				// The footer's and the friend screen's approval count label sits on their badge.
				if (name == "CommonUI")
				{
					var footer = root.GetComponentInChildren<Footer>(true);
					footer.FriendBadgeLabel.transform.parent = footer.FriendBadge.transform;
				}
				if (name == "FriendScene")
				{
					var friend = root.GetComponent<FriendScene>();
					((UILabel)FieldOf(friend, "FriendBadgeLabel").GetValue(friend)).transform.parent = ((GameObject)FieldOf(friend, "FriendBadge").GetValue(friend)).transform;
				}
				// The friend screens' banner prefab holds the banner and the part that opens the
				// screen's dialogs, which the scene holds inactive beside the banner manager (and bulk
				// denial button) they refer to. Labels hold the formats that the code fills: the friend
				// count, a banner's level and last login; the search dialog holds a banner too. The
				// messages of the screens and dialogs stand as their fields' names.
				if (name == "FriendListScene" || name == "FriendPendingScene" || name == "FriendApprovalScene")
				{
					var manager = root.GetComponentInChildren<FriendBannerManager>(true);
					((UILabel)FieldOf(manager, "FriendNamberValue").GetValue(manager)).text = "{0}/{1}";
					var prefab = (GameObject)FieldOf(manager, "BannerPrefab").GetValue(manager);
					FriendBannerLayout(prefab.GetComponent<FriendBanner>());
					var part = prefab.GetComponent(name == "FriendListScene" ? typeof(FriendListBanner) : name == "FriendPendingScene" ? typeof(FriendPendingBanner) : typeof(FriendApprovalBanner));
					foreach (var field in part.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(GameObject)))
					{
						var stray = (GameObject)field.GetValue(part);
						stray.transform.parent = null;
						UnityEngine.Object.Destroy(stray);
						var dialog = (MonoBehaviour)Scenes.AddFilledChild<Transform>(root.transform, field.Name).gameObject.GetComponent(typeof(FriendBanner).Assembly.GetType(field.Name));
						dialog.gameObject.SetActive(false);
						field.SetValue(part, dialog.gameObject);
						var denial = FieldOf(dialog, "CollectiveDenialButton");
						if (denial != null) denial.SetValue(dialog, FieldOf(root.GetComponent<FriendApprovalScene>(), "CollectiveDenialButton").GetValue(root.GetComponent<FriendApprovalScene>()));
						// Each dialog has its own banner, not the one of the dialog filled before it.
						var banner = FieldOf(dialog, "Banner");
						if (((FriendBanner)banner.GetValue(dialog)).transform.parent != dialog.transform) banner.SetValue(dialog, Scenes.AddFilledChild<FriendBanner>(dialog, "Banner"));
						FriendBannerLayout((FriendBanner)banner.GetValue(dialog));
						NamedTexts(dialog);
					}
					NamedTexts(root.GetComponent<MonoBehaviour>());
					// The project's script execution order wakes the scroll view before the screen,
					// whose OnEnable may build banners from a dialog's result at once.
					typeof(MonoBehaviour).GetMethod("Wake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(FieldOf(manager, "ScrollView").GetValue(manager), null);
				}
				if (name == "FriendSearchScene")
				{
					var search = root.GetComponent<FriendSearchScene>();
					var dialog = ((GameObject)FieldOf(search, "FriendApplicationDialog").GetValue(search)).GetComponent<FriendApplicationDialog>();
					dialog.gameObject.SetActive(false);
					FriendBannerLayout((FriendBanner)FieldOf(dialog, "Banner").GetValue(dialog));
					NamedTexts(dialog);
					NamedTexts(search);
				}
				// The present box: a list's grid is its scroll view's object, which holds the rows, and
				// a row's card icon holds its pictures; the card box dialog's label holds the $count
				// that the code fills.
				if (name == "PresentBoxScene")
				{
					foreach (var view in root.GetComponentsInChildren<PresentBoxListView>(true))
					{
						FieldOf(view, "grid").SetValue(view, ((UIScrollView)FieldOf(view, "scrollView").GetValue(view)).GetComponent<UIGrid>());
						var column = FieldOf(view, "columnPrefab").GetValue(view);
						var icon = FieldOf(column, "icon").GetValue(column);
						var card = (CharacterCardIcon)FieldOf(icon, "cardIcon").GetValue(icon);
						foreach (var field in typeof(CharacterCardIcon).GetFields().Where(f => f.GetValue(card) == null))
						{
							var picture = new GameObject(field.Name);
							picture.transform.parent = card.transform;
							field.SetValue(card, picture.AddComponent(field.FieldType));
						}
					}
					var over = FieldOf(root.GetComponent<PresentBoxScene>(), "characterOverDialogPrefab").GetValue(root.GetComponent<PresentBoxScene>());
					((UILabel)FieldOf(over, "text").GetValue(over)).text = "$count";
				}
				// The shop scene file's stone purchase entry is a button that buys stones.
				if (name == "ShopScene")
				{
					var shop = root.GetComponent<ShopScene>();
					EventDelegate.Add(((GameObject)FieldOf(shop, "stonePurchaseMenu").GetValue(shop)).AddComponent<UIButton>().onClick, shop.OnTapStonePurchase);
				}
				// The age confirmation scene file holds its dialogs' captions, messages and button names.
				if (name == "AgeConfirmationScene")
				{
					var age = root.GetComponent<AgeConfirmationScene>();
					FieldOf(age, "LastCaptionText").SetValue(age, "生年月日の確認");
					FieldOf(age, "LastMessageText").SetValue(age, "この生年月日で登録しますか？");
					FieldOf(age, "FraudCaptionText").SetValue(age, "入力エラー");
					FieldOf(age, "FraudMessageText").SetValue(age, "正しい生年月日を入力してください。");
					FieldOf(age, "YesButtonName").SetValue(age, "はい");
					FieldOf(age, "NoButtonName").SetValue(age, "いいえ");
				}
				// The stamina recovery scene file's consumption dialog holds its text, a format of the
				// stones held and those left.
				if (name == "StaminaRecoveryScene")
				{
					var stamina = root.GetComponent<StaminaRecoveryScene>();
					var consumption = FieldOf(stamina, "ConsumptionPrefab").GetValue(stamina);
					((UILabel)FieldOf(consumption, "Text").GetValue(consumption)).text = "鬼呪石を1個使用して\nスタミナを回復しますか？\n\n所持鬼呪石　{0}個　→　[FFF000]{1}[-]個";
				}
				// The ranking scenes' row prefabs hold a card icon with its picture and sprites.
				if (name == "RankingScene")
				{
					var list = root.GetComponentInChildren<RankingListView>(true);
					var column = ((GameObject)FieldOf(list, "ColumnPrefab").GetValue(list)).GetComponent<RankingListColumn>();
					FieldOf(column, "icon").SetValue(column, CardIcon(column));
				}
				// The PvP ranking's league selector holds the centre button and its button prefab holds
				// one: a collider as wide as the selector's NormalSpace with its button, sprite and
				// league column, under a holder that also holds the league's name.
				if (name == "RankingPvpScene")
				{
					var list = root.GetComponentInChildren<RankingPvpListView>(true);
					var column = ((GameObject)FieldOf(list, "ColumnPrefab").GetValue(list)).GetComponent<RankingPvpListColumn>();
					FieldOf(column, "icon").SetValue(column, CardIcon(column));
					var leagues = root.GetComponentInChildren<RankingLeagueScrollView>(true);
					var center = (BoxCollider)FieldOf(leagues, "CenterButton").GetValue(leagues);
					center.transform.parent = Scenes.AddFilledChild<Transform>(leagues, "League");
					LeagueButton(center, leagues);
					var button = new GameObject("LeagueButton").AddComponent<BoxCollider>();
					button.transform.parent = ((GameObject)FieldOf(leagues, "ButtonPrefab").GetValue(leagues)).transform;
					LeagueButton(button, leagues);
				}
				// The battle scene file holds the field's six standing positions in its circle (named as
				// the characters find them, each with its place "ID_StandingPosition"), the five character panels (named by id), the
				// enemies' place, the ground, the HUD parts and the menu, continue (with its two buttons) and result screens (the member panel's type frame),
				// which the code finds by their class; the colliders of its UI mask (the menu button,
				// the six positions, the five panels, the summon, skill chain and supporter buttons),
				// a speed button for each play speed (RunSpeed, which indexes them), the seven digits of the damage popup prefab, a popup place for each position and the two ends of
				// the way.
				if (name == "BattleMainScene")
				{
					var scene = root.GetComponent<BattleMainScene>();
					var circle = Scenes.AddFilledChild<Battle.Main.Circle>(scene, "Circle");
					var positions = new[] { "0_Behind", "1_Side", "2_Front", "3_Front", "4_Side", "5_Behind" };
					for (int i = 0; i < 6; i++) Scenes.AddFilledChild<Battle.Main.StandingPosition>(circle, positions[i]).OriginObject.name = i + "_StandingPosition";
					for (int i = 0; i < 5; i++)
					{
						var panel = Scenes.AddFilledChild<Battle.Main.CharacterInfoPanel>(scene, i + "_CharacterInfoPanel");
						// A panel is tapped like a button, and has its own gauges and cost digits.
						panel.GetComponent<UIButton>();
						panel.StrengtheningGauge = Scenes.AddFilledChild<Battle.Gauge>(panel, i + "_StrengtheningGauge");
						panel.HpGauge = Scenes.AddFilledChild<Battle.Gauge>(panel, i + "_HpGauge");
						panel.ReturnGauge = Scenes.AddFilledChild<Battle.Gauge>(panel, i + "_ReturnGauge");
						panel.CostLabel = Scenes.AddFilledChild<Battle.Numerics>(panel, i + "_CostLabel");
						for (int j = 0; j < 6; j++)
						{
							panel.BestPlaceIcons[j] = Scenes.AddFilledChild<UISprite>(panel, "BestPlaceIcon" + j);
							panel.NowPlaceIcons[j] = Scenes.AddFilledChild<TweenAlpha>(panel, "NowPlaceIcon" + j);
						}
					}
					foreach (var type in new[] { typeof(Battle.Main.EnemyStandingPositionObject), typeof(Battle.Main.Ground), typeof(Battle.Main.MenuScreen),
						typeof(Battle.Main.ContinueScreen), typeof(Battle.Main.ExpResultScreen), typeof(Battle.Main.RewardResultScreen), typeof(Battle.Main.BattleRewardScreen),
						typeof(Battle.UnisonCutin), typeof(Battle.Main.TutorialPlayer), typeof(Battle.Main.SummonPoints), typeof(Battle.Main.SkillChainButton),
						typeof(Battle.Main.EnemyInfoPanel), typeof(Battle.Main.WayInfoPanel), typeof(Battle.Main.ChargeGauge), typeof(Battle.Main.SummonRankButton),
						typeof(Battle.Main.FieldEffectInfoDisplay), typeof(Battle.Main.SupportButton) })
					{
						typeof(Scenes).GetMethod("AddFilledChild").MakeGenericMethod(type).Invoke(null, new object[] { scene, type.Name });
					}
					// The way's two ends, between which the position icons move.
					Scenes.AddFilledChild<Transform>(scene, "StartPosition");
					Scenes.AddFilledChild<Transform>(scene, "EndPosition").position = new Vector3(1, 0, 0);
					// The continue screen's two buttons call the scene's continue and give-up.
					var continueScreen = root.GetComponentInChildren<Battle.Main.ContinueScreen>(true);
					Scenes.AddFilledChild<UIButton>(continueScreen, "ContinueButton").onClick.Add(new EventDelegate(scene, "OnClickContinueButton"));
					Scenes.AddFilledChild<UIButton>(continueScreen, "EliminatedBattleButton").onClick.Add(new EventDelegate(scene, "OnClickEliminatedBattle"));
					// The unison cut-in's picture of each party slot.
					var unison = root.GetComponentInChildren<Battle.UnisonCutin>(true);
					FieldOf(unison, "Images").SetValue(unison, Enumerable.Range(0, 5).Select(i => Scenes.AddFilledChild<UITexture>(unison, "Image" + i)).ToArray());
					// The member panel of the exp result screen shows its card's type frame, as does the
					// reward screen's card icon.
					var member = root.GetComponentInChildren<Battle.Main.ExpResultScreen>(true).MemberPrefab.GetComponent<Battle.Main.PartyMemberPanel>();
					Scenes.AddFilledChild<UISprite>(member.CharIcon, "TypeFrame");
					Scenes.AddFilledChild<UISprite>(root.GetComponentInChildren<Battle.Main.RewardResultScreen>(true).CardIconPrefab.transform, "TypeFrame");
					// The friend invitation's layout texts (the levels "Lv.{0}", the exps "{0}"), its messages
					// and button name as their fields' names, and its card icon's type frame.
					var invite = ((GameObject)FieldOf(scene, "InviteFriendDialogPrefab").GetValue(scene)).GetComponent<Battle.Main.InviteFriendDialog>();
					NamedTexts(invite);
					foreach (var label in new[] { "SuppoterLevel", "SpecialSkillLevel", "CharaExpLabel", "NowExpLabel" }) ((UILabel)FieldOf(invite, label).GetValue(invite)).text = label.EndsWith("Level") ? "Lv.{0}" : "{0}";
					Scenes.AddFilledChild<UISprite>(((GameObject)FieldOf(invite, "CardIconPrefab").GetValue(invite)).GetComponent<CharacterCardIcon>(), "TypeFrame");
					var colliders = new Collider[15];
					for (int i = 0; i < colliders.Length; i++) colliders[i] = Scenes.AddFilledChild<Collider>(scene, "Collider" + i);
					FieldOf(scene, "Colliders").SetValue(scene, colliders);
					FieldOf(scene, "SpeedButton").SetValue(scene, Enumerable.Range(0, 5).Select(i => Scenes.AddFilledChild<UIButton>(scene, "SpeedButton" + i).gameObject).ToArray());
					FillDamagePopup((GameObject)FieldOf(scene, "DamagePopupPrefab").GetValue(scene));
					scene.DamagePopRoot = Enumerable.Range(0, 6).Select(i => Scenes.AddFilledChild<Transform>(scene, "DamagePopRoot" + i).gameObject).ToArray();
				}
				// The PvP battle's scene file holds its productor (with the unison cut-in), header, footer,
				// circle of the rotation, dialog opener and the five attributes' lights.
				if (name == "BattlePvpScene")
				{
					Scenes.AddFilledChild<Battle.Productor>(root.transform, "Productor");
					Scenes.AddFilledChild<Battle.Pvp.PvpHeader>(root.transform, "PvpHeader");
					Scenes.AddFilledChild<Battle.Pvp.PvpFooter>(root.transform, "PvpFooter");
					Scenes.AddFilledChild<Battle.Pvp.CircleController>(root.transform, "CircleController");
					Scenes.AddFilledChild<Battle.DialogUtil>(root.transform, "DialogUtil");
					// A character's HP gauge prefab holds its gauge.
					((GameObject)FieldOf(root.GetComponent<BattlePvpScene>(), "CharacterHpPrefab").GetValue(root.GetComponent<BattlePvpScene>())).GetComponent<Battle.Pvp.CharacterHpGauge>();
					// The damage popup prefab's digit columns, as the quest battle's.
					FillDamagePopup((GameObject)FieldOf(root.GetComponent<BattlePvpScene>(), "DamagePopupPrefab").GetValue(root.GetComponent<BattlePvpScene>()));
					// Its hidden dialogs: pause, result, reward and the opponent's info.
					root.GetComponent<BattlePvpScene>().Dialogs = new Component[] { Scenes.AddFilledChild<Battle.Pvp.PauseDialog>(root.transform, "PauseDialog"), Scenes.AddFilledChild<Battle.Pvp.ResultDialog>(root.transform, "ResultDialog"), Scenes.AddFilledChild<Battle.Pvp.RewardDialog>(root.transform, "RewardDialog"), Scenes.AddFilledChild<Battle.Pvp.OpponentInfoDialog>(root.transform, "OpponentInfoDialog") }.Select(d => d.gameObject).ToArray();
					foreach (var dialog in root.GetComponent<BattlePvpScene>().Dialogs) dialog.SetActive(false);
					// The opponent and result dialogs' five icon frames a side, and the result's ten stars a side, hidden until lit.
					var pvpDialogs = root.GetComponent<BattlePvpScene>().Dialogs;
					var pvpResult = pvpDialogs[1].GetComponent<Battle.Pvp.ResultDialog>();
					foreach (var side in new[] { "Player", "Opponent" })
					{
						foreach (var dialog in new MonoBehaviour[] { pvpDialogs[3].GetComponent<Battle.Pvp.OpponentInfoDialog>(), pvpResult })
						{
							FieldOf(dialog, side + "IconFrames").SetValue(dialog, Enumerable.Range(0, 5).Select(i => Scenes.AddFilledChild<Transform>(dialog, side + "IconFrame" + i).gameObject).ToArray());
						}
						var stars = Enumerable.Range(0, 10).Select(i => Scenes.AddFilledChild<Transform>(pvpResult, side + "Star" + i).gameObject).ToArray();
						foreach (var star in stars) star.SetActive(false);
						FieldOf(pvpResult, side + "Star").SetValue(pvpResult, stars);
					}
					// The field's six standing positions a side (their names start with their ids) in the rotation circle,
					// the footer's five character panels (named likewise) and the header's ten kill stars and their effects a side.
					var pvp = root.GetComponent<BattlePvpScene>();
					var pvpCircle = root.GetComponentInChildren<Battle.Pvp.CircleController>(true);
					foreach (var side in new[] { "Player", "Opponent" })
					{
						var positions = Enumerable.Range(0, 6).Select(i => Scenes.AddFilledChild<Battle.Pvp.StandingPosition>(pvpCircle, i + "_" + side + "Position")).ToArray();
						FieldOf(pvpCircle, side + "StandingPositions").SetValue(pvpCircle, positions);
						FieldOf(pvp, side + "StandPositions").SetValue(pvp, positions.Select(p => p.gameObject).ToArray());
					}
					var pvpHeader = root.GetComponentInChildren<Battle.Pvp.PvpHeader>(true);
					foreach (var side in new[] { "Player", "Opponent" })
					{
						FieldOf(pvpHeader, side + "KillsCount").SetValue(pvpHeader, Enumerable.Range(0, 10).Select(i => Scenes.AddFilledChild<UISprite>(pvpHeader, side + "Kill" + i)).Select(k => { k.spriteName = "star"; return k; }).ToArray());
						FieldOf(pvpHeader, side + "StarEffectObject").SetValue(pvpHeader, Enumerable.Range(0, 10).Select(i => Scenes.AddFilledChild<Transform>(pvpHeader, side + "StarEffect" + i).gameObject).ToArray());
					}
					var pvpFooter = root.GetComponentInChildren<Battle.Pvp.PvpFooter>(true);
					FieldOf(pvpFooter, "Panels").SetValue(pvpFooter, Enumerable.Range(0, 5).Select(i =>
					{
						var panel = Scenes.AddFilledChild<Battle.Pvp.CharacterInfoPanel>(pvpFooter, i + "_CharacterInfoPanel");
						// A panel is tapped like a button.
						panel.GetComponent<UIButton>();
						panel.StrengtheningGauge = Scenes.AddFilledChild<Battle.Gauge>(panel, i + "_StrengtheningGauge");
						panel.HpGauge = Scenes.AddFilledChild<Battle.Gauge>(panel, i + "_HpGauge");
						panel.ReturnGauge = Scenes.AddFilledChild<Battle.Gauge>(panel, i + "_ReturnGauge");
						panel.CostNumeratorLabel = Scenes.AddFilledChild<Battle.Numerics>(panel, i + "_CostNumeratorLabel");
						panel.CostDenominatorLabel = Scenes.AddFilledChild<Battle.Numerics>(panel, i + "_CostDenominatorLabel");
						for (int j = 0; j < 6; j++)
						{
							panel.BestPlaceIcons[j] = Scenes.AddFilledChild<UISprite>(panel, "BestPlaceIcon" + j);
							panel.NowPlaceIcons[j] = Scenes.AddFilledChild<TweenAlpha>(panel, "NowPlaceIcon" + j);
						}
						return panel;
					}).ToArray());
					// The unison cut-in's picture of each party slot.
					var pvpUnison = root.GetComponentInChildren<Battle.Productor>(true).UnisonCutin;
					FieldOf(pvpUnison, "Images").SetValue(pvpUnison, Enumerable.Range(0, 5).Select(i => Scenes.AddFilledChild<UITexture>(pvpUnison, "Image" + i)).ToArray());
					FieldOf(root.GetComponent<BattlePvpScene>(), "AttributeLight").SetValue(root.GetComponent<BattlePvpScene>(), Enumerable.Range(0, 5).Select(i => Scenes.AddFilledChild<TweenAlpha>(root.transform, "AttributeLight" + i)).ToArray());
				}
				if (name == "BattleMainScene" && !Animator.ClipEvents.Any(e => e.Message == "EnemyAnimationEvent")) AddBattleClipEvents();
				if (name == "BattlePvpScene" && !Animator.ClipEvents.Any(e => e.Parameter == "PvpAttackHitEffect")) AddPvpClipEvents();
				// The party editor's name dialog holds its text field as a child; the dialog's OK button
				// hands that field to OnTapEditNameOK.
				if (name == "PartyEditScene")
				{
					Scenes.AddFilledChild<UIInput>(root.GetComponent<PartyEditScene>().NameDialog.transform, "NameInput");
				}
				// The supporter banner prefab holds its banner, whose level labels are the formats that it fills.
				if (name == "SupportSelectionScene")
				{
					var support = root.GetComponent<SupportSelectionScene>();
					var supportBanner = ((GameObject)FieldOf(support, "BannerPrefab").GetValue(support)).GetComponent<SupportSelectionBanner>();
					((UILabel)FieldOf(supportBanner, "PlayerLevel").GetValue(supportBanner)).text = "Lv.{0}";
					((UILabel)FieldOf(supportBanner, "SpecialLevel").GetValue(supportBanner)).text = "Lv.{0}";
					// Its card icon, filled as the icon's prefab is (deeper than scene filling goes).
					var supportIcon = Scenes.AddFilledChild<CharacterCardIcon>(root.transform, "CardIconPrefab");
					supportIcon.transform.parent = ((Transform)FieldOf(supportBanner, "CardIcon").GetValue(supportBanner)).parent;
					FieldOf(supportBanner, "CardIcon").SetValue(supportBanner, supportIcon.transform);
				}
				var boot = root.GetComponents<BootScene>().FirstOrDefault();
				if (boot == null) return;
				boot.appInfo.APIServer = apiServer;
				boot.appInfo.S3Server = storageServer;
			};
			// A PvP character's prefab holds an animator controller for each of its uses (AnimType).
			Scenes.Materialized += component =>
			{
				if (component.GetType().FullName != "Battle.Pvp.AnimatorContainer") return;
				var uses = Enum.GetValues(component.GetType().GetNestedType("AnimType")).Length;
				FieldOf(component, "Controllers").SetValue(component, Enumerable.Range(0, uses).Select(i => new RuntimeAnimatorController()).ToArray());
			};
			Application.LoadLevel("BootScene");
		}

		// The events of the battle's clips, as its prefabs and controllers hold them: an enemy lands
		// and ends its sortie, starts its charge and hits in an attack, hits in its running attack,
		// starts and ends its move, dies (then the boss's slow motion ends); a character or the
		// supporter hits in an attack, a skill chain attack and a special skill; the ground's
		// reverse scroll passes its middle and loops every second. The states are the motion keys
		// of the stand-in server's enemies and of MstCardMotion and MstSpecialSkill.
		static void AddBattleClipEvents()
		{
			Func<Animator, bool> enemy = a => a.GetComponents<Battle.Main.EnemyObject>().Length > 0;
			Func<Animator, bool> character = a => a.GetComponents<Battle.Main.PlayerObject>().Length > 0 || a.GetComponents<Battle.Main.SuppoterObject>().Length > 0;
			Func<Animator, bool> ground = a => a.GetComponents<Battle.Main.Ground>().Length > 0;
			var events = new[]
			{
				new { Of = enemy, State = "sortie", At = 0.2f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "Landing" },
				new { Of = enemy, State = "sortie", At = 0.5f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "SortieEnd" },
				new { Of = enemy, State = "attack", At = 0f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "ChargeAttackStart" },
				new { Of = enemy, State = "attack", At = 0.2f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "AttackHit" },
				new { Of = enemy, State = "MoveAttack", At = 0.2f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "RunAttackHit" },
				new { Of = enemy, State = "MoveStart", At = 0f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "MoveStart" },
				new { Of = enemy, State = "MoveStart", At = 1.75f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "MoveEnd" },
				new { Of = enemy, State = "death", At = 0.5f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "Dead" },
				new { Of = enemy, State = "death", At = 1f, Loop = 0f, Message = "EnemyAnimationEvent", Parameter = "EndSlow" },
				new { Of = character, State = "attack", At = 0.2f, Loop = 0f, Message = "PlayerAnimationEvent", Parameter = "AttackHit" },
				new { Of = character, State = "unison_attack", At = 0.2f, Loop = 0f, Message = "PlayerAnimationEvent", Parameter = "AttackHit" },
				new { Of = character, State = "skill", At = 0.2f, Loop = 0f, Message = "PlayerAnimationEvent", Parameter = "SpecialAttackHit" },
				new { Of = ground, State = "ReverseSpeed", At = 0.5f, Loop = 1f, Message = "GroundAnimationEvent", Parameter = "ReverseMid" },
				new { Of = ground, State = "ReverseSpeed", At = 1f, Loop = 1f, Message = "GroundAnimationEvent", Parameter = "ReverseLoop" },
			};
			foreach (var e in events)
			{
				Animator.ClipEvents.Add(new Animator.ClipEvent { Of = e.Of, State = e.State, At = e.At, Loop = e.Loop, Message = e.Message, Parameter = e.Parameter });
			}
			// The next enemy walks in (its MoveReverse clip) while the ground scrolls back, past the end of its loop.
			Animator.ClipLengths["MoveReverse"] = 1f;
		}

		// The events of the PvP characters' clips: a hit 0.2 s into an attack (its state is the motion key,
		// the position and the direction), a unison attack (the key and the position) and a special skill
		// (the key and its level). The keys are MstCardMotion's and MstSpecialSkill's.
		static void AddPvpClipEvents()
		{
			Func<Animator, bool> character = a => a.GetComponents<Battle.Pvp.CharacterAbstract>().Length > 0;
			var states = Enumerable.Range(2, 3).SelectMany(p => new[] { "Front", "Left", "Right" }.Select(d => new { State = "attack" + p + d, Parameter = "PvpAttackHitEffect" }))
				.Concat(Enumerable.Range(0, 6).Select(p => new { State = "unison_attack" + p, Parameter = "PvpCoopAttackHitEffect" }))
				.Concat(Enumerable.Range(1, 4).Select(l => new { State = "skillLv" + l, Parameter = "PvpSpAttackHitEffect" }));
			foreach (var e in states)
			{
				Animator.ClipEvents.Add(new Animator.ClipEvent { Of = character, State = e.State, At = 0.2f, Message = "OnAnimationEvent", Parameter = e.Parameter });
			}
		}

		// A card icon's picture and sprites, which a prefab file holds deeper than scene filling goes.
		static CharacterCardIcon CardIcon(Component owner)
		{
			var icon = new GameObject("CardIcon").AddComponent<CharacterCardIcon>();
			icon.transform.parent = owner.transform;
			foreach (var field in typeof(CharacterCardIcon).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				var part = new GameObject(field.Name);
				part.transform.parent = icon.transform;
				field.SetValue(icon, field.FieldType == typeof(UITexture) ? (Component)part.AddComponent<UITexture>() : part.AddComponent<UISprite>());
			}
			return icon;
		}

		// A league button of the PvP ranking's selector, beside the label of its league.
		static void LeagueButton(BoxCollider button, RankingLeagueScrollView leagues)
		{
			button.size = new Vector3((int)FieldOf(leagues, "NormalSpace").GetValue(leagues), 60, 0);
			button.gameObject.AddComponent<UIButton>();
			button.gameObject.AddComponent<UISprite>();
			FieldOf(button.gameObject.AddComponent<RankingLeagueColumn>(), "ScrollView").SetValue(button.GetComponent<RankingLeagueColumn>(), leagues);
			new GameObject("LeagueName").AddComponent<UILabel>().transform.parent = button.transform.parent;
		}

		// A friend banner's layout texts: its level and last login labels, and the words of the time
		// since the last login.
		static void FriendBannerLayout(FriendBanner banner)
		{
			((UILabel)FieldOf(banner, "Level").GetValue(banner)).text = "Lv.{0}";
			((UILabel)FieldOf(banner, "LastLoginDate").GetValue(banner)).text = "最終ログイン {0}";
			FieldOf(banner, "TimeBeforeText").SetValue(banner, "時間前");
			FieldOf(banner, "DaysAgoText").SetValue(banner, "日前");
			FieldOf(banner, "DayOrMoreBeforeText").SetValue(banner, "日以上前");
		}

		// Texts that a scene file gives a behaviour's string fields (messages, captions, button
		// names), where empty, stand as the fields' names.
		static void NamedTexts(MonoBehaviour behaviour)
		{
			foreach (var field in behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.FieldType == typeof(string) && string.IsNullOrEmpty((string)field.GetValue(behaviour))) field.SetValue(behaviour, field.Name);
			}
		}

		// A damage popup prefab's seven digit columns, each with its digit sprite and the sprite's atlas.
		static void FillDamagePopup(GameObject prefab)
		{
			var popup = prefab.GetComponent<Battle.DamagePopup>();
			popup.Columns = Enumerable.Range(0, 7).Select(i => Scenes.AddFilledChild<UISprite>(popup, "Column" + i).gameObject).ToArray();
			foreach (var column in popup.Columns)
			{
				var digit = Scenes.AddFilledChild<UISprite>(column.transform, "DamageRelLabel");
				digit.atlas = Scenes.AddFilledChild<UIAtlas>(digit, "Atlas");
			}
		}

		// A field that a scene file sets and the code keeps private.
		static FieldInfo FieldOf(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		public void RunFrame()
		{
			Player.Tick(FrameSeconds);
			if (Application.QuitRequested) Quit = true;
		}

		// Runs frames in real time for the given seconds.
		public void Run(double seconds)
		{
			var clock = Stopwatch.StartNew();
			var frames = 0;
			while (clock.Elapsed.TotalSeconds < seconds && !Quit)
			{
				RunFrame();
				frames++;
				var sleep = (int)(frames * FrameMilliseconds - clock.ElapsedMilliseconds);
				if (sleep > 0) Thread.Sleep(sleep);
			}
		}

		public string Execute(string line)
		{
			var words = Split(line);
			if (words.Count == 0) return "";
			var args = words.Skip(1).ToArray();
			try
			{
				switch (words[0])
				{
					case "scenes": return Scenes_();
					case "show": return Show();
					case "tap": return Tap(args);
					case "press": return Press(args[0], true);
					case "release": return Press(args[0], false);
					case "type": return TypeText(args);
					case "drag": return Drag(args);
					case "back":
						Player.BackKeyDown = true;
						RunFrame();
						return "ok\n";
					case "wait":
						Run(double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture));
						return "ok\n";
					case "maintenance":
						// maintenance on|off: the in-process server's switch (not a server named by --server).
						Server.Maintenance = args[0] == "on";
						return "ok\n";
					case "quit":
						Quit = true;
						return "ok\n";
					default:
						return "unknown command: " + words[0] + "\n";
				}
			}
			catch (Exception e)
			{
				return "error: " + e.Message + "\n";
			}
		}

		static List<string> Split(string line)
		{
			var words = new List<string>();
			var sb = new StringBuilder();
			bool quoted = false, any = false;
			foreach (var ch in line)
			{
				if (ch == '"') { quoted = !quoted; any = true; }
				else if (char.IsWhiteSpace(ch) && !quoted)
				{
					if (any) words.Add(sb.ToString());
					sb.Length = 0;
					any = false;
				}
				else { sb.Append(ch); any = true; }
			}
			if (any) words.Add(sb.ToString());
			return words;
		}

		static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (var root in Player.RootObjects)
			{
				foreach (var t in root.GetComponentsInChildren<Transform>())
				{
					if (t.gameObject.activeInHierarchy) yield return t.gameObject;
				}
			}
		}

		string Scenes_()
		{
			var sb = new StringBuilder();
			foreach (var name in Scenes.Alive) sb.Append("scene ").Append(name).Append('\n');
			foreach (var go in ActiveObjects())
			{
				if (go.GetComponents<MonoBehaviour>().Any(c => c.GetType().Name.EndsWith("Dialog") && c.enabled)) sb.Append("dialog ").Append(go.name).Append('\n');
			}
			return sb.ToString();
		}

		// The active labels' text, the enabled buttons and the text inputs of the screen, then the
		// errors logged since the last look.
		string Show()
		{
			var sb = new StringBuilder();
			foreach (var go in ActiveObjects())
			{
				var label = go.GetComponents<UILabel>().FirstOrDefault();
				if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
				{
					sb.Append("label ").Append(go.name).Append(": ").Append(label.text.Replace("\n", "\\n")).Append('\n');
				}
				// The battle's numbers are rows of digit sprites (Battle.Numerics); their text is shown as a label's.
				var digits = go.GetComponents<Battle.Numerics>().FirstOrDefault();
				if (digits != null && digits.enabled && !string.IsNullOrEmpty(digits.Text))
				{
					sb.Append("label ").Append(go.name).Append(": ").Append(digits.Text).Append('\n');
				}
				var sprite = go.GetComponents<UISprite>().FirstOrDefault();
				if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append("sprite ").Append(go.name).Append(": ").Append(sprite.spriteName).Append('\n');
				var button = go.GetComponents<UIButton>().FirstOrDefault();
				if (button != null && button.isEnabled) sb.Append("button ").Append(go.name).Append('\n');
				if (button != null && button.isEnabled && button.normalSprite != null && button.normalSprite.EndsWith("_on")) sb.Append("marked ").Append(go.name).Append('\n');
				var slider = go.GetComponents<UISlider>().FirstOrDefault();
				if (slider != null && slider.enabled) sb.Append("slider ").Append(go.name).Append(": ").Append(slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
				var input = go.GetComponents<UIInput>().FirstOrDefault();
				if (input != null && input.enabled) sb.Append("input ").Append(go.name).Append(": ").Append(input.value).Append('\n');
			}
			foreach (var web in UnityEngine.Object.FindObjectsOfType<WebViewObject>())
			{
				if (web.Visible) sb.Append("webview ").Append(web.Url).Append('\n');
			}
			lock (errors)
			{
				foreach (var e in errors) sb.Append("error ").Append(e).Append('\n');
				errors.Clear();
			}
			return sb.ToString();
		}

		// tap NAME [ARGS]: the public method NAME of an active behaviour (OBJECT.NAME where several
		// have it), else the click of the active object named NAME. OBJECT#N.NAME: the Nth of them.
		string Tap(string[] words)
		{
			var name = words[0];
			var args = words.Skip(1).ToArray();
			string objectName = null;
			var index = 0;
			var dot = name.LastIndexOf('.');
			if (dot > 0)
			{
				objectName = name.Substring(0, dot);
				name = name.Substring(dot + 1);
				var hash = objectName.LastIndexOf('#');
				if (hash > 0)
				{
					index = int.Parse(objectName.Substring(hash + 1)) - 1;
					objectName = objectName.Substring(0, hash);
				}
			}
			var targets = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
			foreach (var go in ActiveObjects())
			{
				foreach (var mb in go.GetComponents<MonoBehaviour>())
				{
					if (!mb.enabled) continue;
					if (objectName != null && go.name != objectName && mb.GetType().Name != objectName) continue;
					var m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length && x.DeclaringType.Assembly != typeof(UIButton).Assembly);
					if (m != null) targets.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, m));
				}
			}
			if (targets.Count > 1 && objectName == null)
			{
				return "ambiguous: " + string.Join(", ", targets.Select(t => t.Key.name + "." + name).ToArray()) + "\n";
			}
			if (targets.Count > index)
			{
				var target = targets[index];
				var parameters = target.Value.GetParameters();
				var values = new object[args.Length];
				for (int i = 0; i < args.Length; i++) values[i] = Convert(args[i], parameters[i].ParameterType);
				var result = target.Value.Invoke(target.Key, values);
				var routine = result as System.Collections.IEnumerator;
				if (routine != null) target.Key.StartCoroutine(routine);
				RunFrame();
				return "ok\n";
			}
			// OBJECT.NAME: the button named NAME inside the object named OBJECT.
			var button = ActiveObjects().Where(go => go.name == name && (objectName == null || go.transform.parent != null && go.transform.parent.name == objectName)
				&& (go.GetComponents<UIButton>().Any() || go.GetComponents<UIEventTrigger>().Any())).Skip(index).FirstOrDefault();
			if (button == null) return "not found: " + words[0] + "\n";
			var b = button.GetComponents<UIButton>().FirstOrDefault();
			// A disabled button leaves the click to an event trigger beside it.
			if (b != null && !b.isEnabled && !button.GetComponents<UIEventTrigger>().Any()) return "disabled: " + name + "\n";
			// A button that nothing listens to acts through NGUI's messages: the press and release, then the click.
			if (b != null && b.onClick.Count == 0)
			{
				button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
				button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			}
			button.SendMessage("OnClick");
			RunFrame();
			return "ok\n";
		}

		// press NAME, release NAME: a finger put on or lifted from the active object named NAME (the
		// OnPress message the touch sends).
		string Press(string name, bool down)
		{
			var target = ActiveObjects().FirstOrDefault(go => go.name == name);
			if (target == null) return "not found: " + name + "\n";
			target.SendMessage("OnPress", down);
			RunFrame();
			return "ok\n";
		}

		// type NAME TEXT: what the device's keyboard leaves in the active text field named NAME.
		string TypeText(string[] words)
		{
			var field = ActiveObjects().Where(go => go.name == words[0]).Select(go => go.GetComponents<UIInput>().FirstOrDefault()).FirstOrDefault(x => x != null);
			if (field == null) return "not found: " + words[0] + "\n";
			field.value = words.Length > 1 ? words[1] : "";
			RunFrame();
			return "ok\n";
		}

		// drag NAME VALUE: a finger moves the active slider named NAME to VALUE (0 to 1) and lets go.
		string Drag(string[] words)
		{
			var slider = ActiveObjects().Select(go => go.name == words[0] ? go.GetComponents<UISlider>().FirstOrDefault() : null).FirstOrDefault(x => x != null);
			if (slider == null) return "not found: " + words[0] + "\n";
			slider.value = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
			if (slider.onDragFinished != null) slider.onDragFinished();
			RunFrame();
			return "ok\n";
		}

		static object Convert(string word, Type type)
		{
			if (type == typeof(string)) return word;
			if (type == typeof(int)) return int.Parse(word);
			if (type == typeof(bool)) return bool.Parse(word);
			if (type == typeof(float)) return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);
			if (type.IsEnum) return Enum.Parse(type, word);
			// A drag's movement: "x,y".
			if (type == typeof(Vector2))
			{
				var xy = word.Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				return new Vector2(xy[0], xy[1]);
			}
			var go = ActiveObjects().FirstOrDefault(x => x.name == word);
			if (go == null) throw new ArgumentException("no object named " + word);
			if (type == typeof(GameObject)) return go;
			return go.GetComponent(type);
		}

		// The program ends (quit, the end of input, Application.Quit, a test's game disposed).
		public void Dispose()
		{
			Player.Quit();
			if (Server != null) Server.Stop();
		}
	}
}
