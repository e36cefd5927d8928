/*
 * Keeps the local player's identity and server-synced state. A device ID and a player ID are
 * stored in PlayerOption, and the login, account creation, transfer and info requests are wrapped
 * as deferred observables. Each request is built and called only when its observable is
 * subscribed, and its success handler copies response fields into the static PlayerData store.
 * GetInfo sends string keys mapped from InfoKey, and SetInfo replaces only the sections that the
 * response contains. Login sends the player ID saved by CreateUser or ExecTransfer, while
 * GetPvpParty and SetPvpParty fill the same PvP party fields in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using WebAPI;
using WebAPI.Gen;
using GetMypageInfo = WebAPI.Gen.GetMypageInfo;
using Login = WebAPI.Gen.Login;
using ExecTransfer = WebAPI.Gen.ExecTransfer;

/// <summary>
/// ユーザーデータ制御
/// 
/// </summary>
public static class PlayerDataManager {
	/// <summary>
	/// Platform IDの取得
	/// </summary>
	/// <returns></returns>
	private static string getPlatformId() {
		// The device ID is created once and saved; later calls return the stored value, so the
		// same ID keeps being sent to the server.
		var option = PlayerOption.Load();
		if (string.IsNullOrEmpty(option.DeviceID)) {
			var deviceId = SystemInfo.deviceUniqueIdentifier;
			// If the system gives no identifier, a random GUID in "N" format (32 hex digits, no
			// hyphens) is used instead.
			if (string.IsNullOrEmpty(deviceId)) {
				deviceId = Guid.NewGuid().ToString("N");
			}
			option.DeviceID = deviceId;
			option.Save();
		}

		return option.DeviceID;
	}

	/// <summary>
	/// プラットフォームタイプを取得
	/// </summary>
	/// <returns></returns>
	private static int GetPlatformType() {
		// Android maps to 0, iPhone to 1, and every other runtime, such as the editor, to 2;
		// CreateUser and ExecTransfer send this value.
		if (Application.platform == RuntimePlatform.Android) {
			return 0;
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return 1;
		} else {
			return 2;
		}
	}

	/// <summary>
	/// データ存在確認
	/// </summary>
	/// <returns>データ</returns>
	public static bool DataExists() {
		var option = PlayerOption.Load();
		// A player counts as present once a non-empty PlayerID has been saved.
		return !string.IsNullOrEmpty(option.PlayerID);
	}

	/// <summary>
	/// データクリア
	/// </summary>
	public static void ClearData() {
		// Wipes all prefs, then saves a newly constructed PlayerOption, so the stored player and
		// device IDs are replaced by its defaults.
		DataStorage.Prefs.Clear();

		var option = new PlayerOption();
		option.Save();
	}

	/// <summary>
	/// ログイン
	/// </summary>
	/// <returns>ストリーム</returns>
	public static IObservable<Unit> Login() {
		// Defer delays reading the IDs, building the hash and sending the request until
		// subscription, so each subscribe uses the currently saved IDs and makes a new call.
		return Observable.Defer(() => {
			var option = PlayerOption.Load();
			var playerID = option.PlayerID;
			var platformID = getPlatformId();

			// The hash input joins player ID, device ID and the login hash key with commas, for
			// example "P,D,K"; the MD5 of its UTF-8 bytes is sent alongside the plain IDs.
			var joinText = String.Join(",", new String[] { playerID, platformID, WebAPIConf.LoginHashKey });
			var hash = BinUtil.GetMD5Hash(System.Text.Encoding.UTF8.GetBytes(joinText));

			var request = new global::WebAPI.Gen.Login(playerID, platformID, hash);
			request.checkCrossDateLine = false;
			request.Call();
			// PlayerData.PlayerId and the SmartBeat user ID are set only after a successful reply;
			// an error leaves them unchanged.
			return request.ToObservable().Do(result => {
				PlayerData.PlayerId = playerID;
				SmartBeat.SmartBeat.setUserId(PlayerData.PlayerId);
			}).Select(_ => Unit.Default);
		});
	}

	/// <summary>
	/// ユーザー作成
	/// </summary>
	/// <returns>ストリーム</returns>
	public static IObservable<Unit> CreateUser() {
		return Observable.Defer(() => {
			// The nonce is fetched first, and the creation request is built inside SelectMany, so
			// it is sent only after the nonce response arrives and carries its nonce_data.
			var nonce = new GetNonce();
			nonce.Call();

			return nonce.ToObservable().SelectMany(nonceResult => {

				var platformID = getPlatformId();
				var platformType = GetPlatformType();

				var request = new global::WebAPI.Gen.CreateUser(platformID, platformType, nonceResult.nonce_data);
				request.checkCrossDateLine = false;
				request.Call();

				// The server-assigned player_id is saved to PlayerOption, so DataExists returns
				// true from then on and Login reads this ID.
				return request.ToObservable().Do(result => {
					var option = PlayerOption.Load();
					option.PlayerID = result.player_id;
					option.Save();

					PlayerData.PlayerId = result.player_id;

					SmartBeat.SmartBeat.setUserId(PlayerData.PlayerId);
				}).Select(_ => Unit.Default);
			});
		});
	}

	/// <summary>
	/// ユーザー引継ぎ
	/// </summary>
	/// <param name="playerID">引き継ぐプレイヤーID</param>
	/// <param name="transferCode">引き継ぎコード</param>
	/// <returns>ストリーム</returns>
	public static IObservable<Unit> ExecTransfer(string playerID, string transferCode) {
		return Observable.Defer(() => {
			var platformID = getPlatformId();

			// Sends the target player ID, the transfer code, and this device's ID and platform
			// type.
			var request = new global::WebAPI.Gen.ExecTransfer(playerID, transferCode, platformID, GetPlatformType());
			request.checkCrossDateLine = false;
			request.Call();
			return request.ToObservable().Do(result => {
				// On success all local prefs are cleared first, then the transferred player ID and
				// the device ID read before the request are written back, which keeps the
				// identifier that was sent to the server.
				ClearData();

				var option = PlayerOption.Load();
				option.PlayerID = playerID;
				option.DeviceID = platformID;
				option.Save();

				PlayerData.PlayerId = playerID;

				SmartBeat.SmartBeat.setUserId(PlayerData.PlayerId);
			}).Select(_ => Unit.Default);
		});
	}

	/// <summary>
	/// 情報キー
	/// </summary>
	public enum InfoKey {
		Player,		// プレイヤー基本情報
		Card,		// カード情報
		Party,		// クエストパーティ情報
		Item,		// アイテム一覧
		Recent,		// お知らせ
		Banner,		// バナー情報
		Pvp,		// PVP関連情報
	}

	/// <summary>
	/// 情報取得
	/// </summary>
	/// <param name="key">取得キー一覧</param>
	/// <returns>ストリーム</returns>
	public static IObservable<GetMypageInfo.GetMypageInfoResponse> GetInfo(params InfoKey[] key) {
		return Observable.Defer(() => {
			// Each key becomes its request string; for example, GetInfo(InfoKey.Player,
			// InfoKey.Card) sends ["player","card"], and with no keys an empty array is sent.
			var request = new GetMypageInfo(key.Select(x => GetInfoKeyName(x)).ToArray());
			request.checkCrossDateLine = false;
			request.compressResult = true;
			request.Call();
			// SetInfo runs on each response before it reaches the subscriber, so PlayerData is
			// already updated when downstream code sees the result.
			return request.ToObservable().Do(SetInfo);
		});
	}

	/// <summary>
	/// 情報セット
	/// </summary>
	/// <param name="result">結果</param>
	private static void SetInfo(GetMypageInfo.GetMypageInfoResponse result) {
		// Each section is applied only when it is present; a null section leaves the earlier
		// PlayerData values untouched.
		if (result.mypage_info.player_info != null) {
			// プレイヤー情報
			var info = result.mypage_info.player_info;
			var status = PlayerData.Status;

			status.Name = info.name;
			status.Level = info.level;
			status.Exp = info.exp;
			status.CardExp = info.card_exp;
			status.Grade = info.grade;
			status.GradePoint = info.grade_point;
			status.Stones = info.stones;
			status.Gold = info.gold;
			status.Medal = info.medal;
			status.AP = info.ap;
			status.MaxAP = info.max_ap;
			status.RecoveryTime = info.recovery_time;
			status.PartyCost = info.party_cost;
			status.CardCapacity = info.card_capacity;
			status.FriendCapacity = info.friend_capacity;
			// Server flags are integers, and only 1 counts as true.
			status.BirthdayRegisterFlag = info.birthday_regist_flag == 1;
			status.TutorialStatus = info.tutorial_status;
		}

		if (result.mypage_info.card_list != null) {
			// カード情報
			PlayerData.Card.Clear();

			// Card keys arrive as strings and are parsed to int, so a non-numeric key makes
			// int.Parse throw; the map was cleared just before, so cards absent from the response
			// are dropped.
			foreach (var key in result.mypage_info.card_list.Keys) {
				var id = int.Parse(key);
				var cardList = result.mypage_info.card_list[key];
				PlayerData.Card[id] = new Data.Player.Card() {
					Id = id,
					CardId = cardList.mt_card_id.ToString(),
					Level = cardList.level,
					MaxLevel = cardList.max_level,
					Exp = cardList.exp,
					SkillLevel = cardList.special_skill_level,
					Protected = cardList.protect_flag == 1,
					NewFlag = cardList.new_flg == 1,
				};
			}
		}

		if (result.mypage_info.party_info != null) {
			// クエストパーティー情報
			PlayerData.Party.Clear();

			// Party keys are parsed to int and inserted in ascending order, so keys "10" and "2"
			// go in as 2 then 10; two keys parsing to the same number, such as "01" and "1", make
			// ToDictionary throw.
			var list = result.mypage_info.party_info.Keys.ToDictionary(key => int.Parse(key), key => result.mypage_info.party_info[key]);
			foreach (var idx in list.Keys.OrderBy(x => x)) {
				var party = list[idx];
				PlayerData.Party[idx] = new Data.Player.Party() {
					Id = idx,
					Name = party.party_name,
					SelectFlag = party.select_flag,
					Leader = party.leader_id,
					Member1 = party.member_id1,
					Member2 = party.member_id2,
					Member3 = party.member_id3,
					Member4 = party.member_id4,
				};
			}
		}

		if (result.mypage_info.item_list != null) {
			// アイテム情報
			PlayerData.Item.Clear();

			// Items replace the whole item map, keyed by parsed integer ID, in the same way as
			// cards.
			foreach (var key in result.mypage_info.item_list.Keys) {
				var id = int.Parse(key);
				var item = result.mypage_info.item_list[key];
				PlayerData.Item[id] = new Data.Player.Item() {
					Id = id,
					Count = item.item_count,
				};
			}
		}

		// The PvP fields are written into the same Status object as the player section, so they
		// are updated even when player_info is absent.
		if (result.mypage_info.pvp_info != null) {
			var status = PlayerData.Status;
			var pvpInfo = result.mypage_info.pvp_info;
			status.PvpStatus = pvpInfo.pvp_status;
			status.PvpRecoveryTime = pvpInfo.next_recovery_date;
			status.PvpUnlockCondition = pvpInfo.unlock_condition;
		}
	}

	/// <summary>
	/// 情報キーをString値で取得
	/// </summary>
	/// <param name="key">キー</param>
	/// <returns>変換値</returns>
	private static string GetInfoKeyName(InfoKey key) {
		// The returned strings are what GetMypageInfo receives; any value without a case maps to
		// an empty string.
		switch (key) {
		case InfoKey.Player: return "player";		
		case InfoKey.Card:   return "card";   			
		case InfoKey.Party:  return "party";   		
		case InfoKey.Item:   return "item";  		
		case InfoKey.Recent: return "recent"; 		
		case InfoKey.Banner: return "banner";			
		case InfoKey.Pvp:	 return "pvp";
		default:      return string.Empty; 
		}
		
	}

	/// <summary>
	/// 防衛戦情報取得
	/// </summary>
	/// <returns>ストリーム</returns>
	public static IObservable<Unit> GetDefenseSchedule() {
		return Observable.Defer(() => {
			var request = new global::WebAPI.Gen.GetTodaysDefenseSchedule();
			request.checkCrossDateLine = false;
			request.Call();
			return request.ToObservable().Do(result => {
				// Entries are sorted by start time and replace the schedule read before.
				var list = result.defense_schedule.OrderBy(x => x.defense_start_date).Select(x => new Data.Player.DefenseSchedule() {
					StartTime = x.defense_start_date,
					EndTime = x.defense_end_date,
				});

				PlayerData.DefenseSchedule.Clear();
				PlayerData.DefenseSchedule.AddRange(list);

			}).Select(_ => Unit.Default);
		});
	}

	/// <summary>
	/// PvPパーティ情報取得
	/// </summary>
	/// <returns>ストリーム</returns>
	public static IObservable<Unit> GetPvpParty() {
		return Observable.Defer(() => {
			var request = new WebAPI.Gen.GetPvpParty();
			request.checkCrossDateLine = false;
			request.Call();

			return request.ToObservable()
				.Do(result => {
					PlayerData.PvpParty.Name = result.party_name;
					// Without party_info, every slot and the leader index are reset to 0, while
					// the name is still taken from the response.
					if (result.party_info == null) {
						PlayerData.PvpParty.LeaderIndex = 0;
						PlayerData.PvpParty.Leader = 0;
						PlayerData.PvpParty.Member1 = 0;
						PlayerData.PvpParty.Member2 = 0;
						PlayerData.PvpParty.Member3 = 0;
						PlayerData.PvpParty.Member4 = 0;
						return;
					}

					// Entries are ordered by numeric key and numbered from 0 in that order;
					// position 0 goes to Leader, 1 to 4 go to Member1 to Member4, and later
					// positions are ignored. For example, keys "3", "1", "2" give positions 0, 1,
					// 2 for keys 1, 2, 3.
					var partys = result.party_info
						.OrderBy(x => int.Parse(x.Key))
						.Select((x, index) => new
						{
							data = x.Value,
							index = index,
						})
						.ToList();
					// LeaderIndex is the position of the first entry flagged leader == 1, or 0
					// when no entry is flagged.
					var leader = partys.FirstOrDefault(x => x.data.leader == 1);
					PlayerData.PvpParty.LeaderIndex = leader == null ? 0 : leader.index;

					// Slots with no matching entry are not reset here, so they keep their earlier
					// values.
					foreach (var data in partys) {
						switch (data.index) {
						case 0:
							PlayerData.PvpParty.Leader = data.data.p_card_id;
							break;
						case 1:
							PlayerData.PvpParty.Member1 = data.data.p_card_id;
							break;
						case 2:
							PlayerData.PvpParty.Member2 = data.data.p_card_id;
							break;
						case 3:
							PlayerData.PvpParty.Member3 = data.data.p_card_id;
							break;
						case 4:
							PlayerData.PvpParty.Member4 = data.data.p_card_id;
							break;

						default:
							break;
						}
					}
				})
				.Select(_ => Unit.Default)
				.Catch((Exception ex) => {
					// Only web API error 100008 is absorbed and turned into a single Unit, so the
					// stream completes with PvpParty left as it was; every other error, and any
					// non-API exception, is passed on.
					var webApiException = ex as WebAPIException;
					if (webApiException == null) return Observable.Throw<Unit>(ex);

					switch (webApiException.ErrorCode) {
					case 100008:        // PVPパーティの読み込みに失敗しました(1回以上編成したパーティが存在しない)
						break;
					default:
						return Observable.Throw<Unit>(ex);
					}

					return Observable.Return(Unit.Default);
				});
		});
	}

	/// <summary>
	/// PvPパーティを設定する
	/// </summary>
	/// <param name="mypageData">Pvpパーティ情報</param>
	public static void SetPvpParty(WebAPI.Gen.GetPvpMypageData.GetPvpMypageDataResponse.MypageData mypageData) {
		// Applies a party already delivered with the PvP mypage data, using the same rules as
		// GetPvpParty; a null pvp_party gives an empty name and a zeroed party.
		var isNull = (mypageData.pvp_party == null);

		if (isNull) {
			PlayerData.PvpParty.Name = string.Empty;
		} else {
			PlayerData.PvpParty.Name = mypageData.pvp_party.name;
		}

		if (isNull || mypageData.pvp_party.party_info == null) {
			PlayerData.PvpParty.LeaderIndex = 0;
			PlayerData.PvpParty.Leader = 0;
			PlayerData.PvpParty.Member1 = 0;
			PlayerData.PvpParty.Member2 = 0;
			PlayerData.PvpParty.Member3 = 0;
			PlayerData.PvpParty.Member4 = 0;
			return;
		}

		// Positions follow ascending numeric key: 0 is Leader and 1 to 4 are the members, later
		// positions are dropped, and slots without an entry keep their old values.
		var partys = mypageData.pvp_party.party_info
			.OrderBy(x => int.Parse(x.Key))
			.Select((x, index) => new
			{
				data = x.Value,
				index = index,
			})
			.ToList();
		var leader = partys.FirstOrDefault(x => x.data.leader == 1);
		PlayerData.PvpParty.LeaderIndex = leader == null ? 0 : leader.index;

		foreach (var data in partys) {
			switch (data.index) {
			case 0:
				PlayerData.PvpParty.Leader = data.data.p_card_id;
				break;
			case 1:
				PlayerData.PvpParty.Member1 = data.data.p_card_id;
				break;
			case 2:
				PlayerData.PvpParty.Member2 = data.data.p_card_id;
				break;
			case 3:
				PlayerData.PvpParty.Member3 = data.data.p_card_id;
				break;
			case 4:
				PlayerData.PvpParty.Member4 = data.data.p_card_id;
				break;

			default:
				break;
			}
		}
	}
}
