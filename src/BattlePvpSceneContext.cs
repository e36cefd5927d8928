/*
 * Gathers everything a PvP battle needs before its scene starts. The PreLoad coroutine calls the
 * begin API, or for a restart the temporary-battle API, and keeps the response. It turns both
 * parties into card lists, queues each card's assets and waits for them to load. It then builds
 * both status records and waits, frame by frame, for the player and opponent character objects.
 * Failures are not thrown: they are stored in Exception and PreLoad stops, so callers must check
 * it afterwards. Dispose destroys the character components that were built and drops every
 * reference.
 */
using System;

using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Battle.Pvp;

using static WebAPI.Gen.BeginPvpBattle;
using Data.Gen;

using UniLinq;
using UniRx;

/// <summary>
/// バトル開始時に必要な情報を保持するクラスです.
/// </summary>
public class BattlePvpSceneContext : IDisposable, ISceneContext
{
	/// <summary>
	/// リスタートフラグです.
	/// </summary>
	protected bool mIsRestart = false;

	/// <summary>
	/// プレイヤーの部隊Idを保持します.
	/// </summary>
	protected int mMyPartyId = 0;

	/// <summary>
	/// 挑戦する部隊Idを保持します.
	/// </summary>
	protected int mOpponentPartyId = 0;

	/// <summary>
	/// 自分のパーティレベルです.
	/// </summary>
	protected int mMyPartyLv = 0;

	/// <summary>
	/// 相手のパーティレベルです.
	/// </summary>
	protected int mOpponentPartyLv = 0;

	/// <summary>
	/// アイテムの一覧です.
	/// </summary>
	protected Dictionary<int, int> mItemList;

	/// <summary>
	/// PVPアイテムを使用するかどうか
	/// </summary>
	protected bool mUsePvpItem = false;

	/// <summary>
	/// 発生したエラー.
	/// </summary>
	protected Exception mException;

	/// <summary>
	/// エラーコードです.
	/// </summary>
	protected int mErrorCode;

	/// <summary>
	/// 自分のステータスです.
	/// </summary>
	protected PvpStatus mPlayerStatus = null;

	/// <summary>
	/// 相手のステータスです.
	/// </summary>
	protected PvpStatus mOpponentStatus = null;

	/// <summary>
	/// プレイヤーのステータスです.
	/// </summary>
	protected List<Player> mPlayerList = null;

	/// <summary>
	/// 相手のステータスです.
	/// </summary>
	protected List<Opponent> mOpponentList = null;

	/// <summary>
	/// 背景のテクスチャです.
	/// </summary>
	protected Texture2D mBackGroundImage;

	/// <summary>
	/// バトル開始APIのレスポンスです.
	/// </summary>
	protected BeginPvpBattleResponse mBeginPvpBattleResponse = null;

	/// <summary>
	/// 新しくバトル画面を生成するときのコンストラクター.
	/// </summary>
	public BattlePvpSceneContext( int playerPartyLv, int opponentPartyId, int opponentPartyLv, Dictionary<int,int> itemList, bool usePvpItem = false)
	{
		// Only this constructor fills the party and item fields, which PreLoad sends to start the
		// battle.
		this.mMyPartyLv = playerPartyLv;
		this.mOpponentPartyId = opponentPartyId;
		this.mOpponentPartyLv = opponentPartyLv;
		this.mItemList = itemList;
		this.mUsePvpItem = usePvpItem;
		this.mIsRestart = false;
	}

	/// <summary>
	/// リスタートするためのバトル画面を生成するときのコンストラクター.
	/// </summary>
	public BattlePvpSceneContext()
	{
		// A restart context leaves every party field at zero and the item list null; PreLoad
		// fetches the battle under way instead of starting one.
		mIsRestart = true;
	}
	
	/// <summary>
	/// リスタートフラグ.
	/// </summary>
	public bool IsRestart
	{
		get
		{
			return mIsRestart;
		}
	}

	/// <summary>
	/// 発生したエラー.
	/// </summary>
	public Exception Exception
	{
		get
		{
			// Holds an error from the begin call or from building either party; it stays null when
			// PreLoad succeeds.
			return mException;
		}
	}

	/// <summary>
	/// エラーコード.
	/// </summary>
	public int ErrorCode
	{
		get
		{
			// PreLoad only ever writes 0 here, after a successful begin call.
			return mErrorCode;
		}
	}

	/// <summary>
	/// プレイヤーのパーティのレベルです.
	/// </summary>
	public int PlayerPartyLv{
		get{
			return mMyPartyLv;
		}
	}

	/// <summary>
	/// プレイヤーのステータスです.
	/// </summary>
	public PvpStatus PlayerStatus
	{
		get
		{
			return mPlayerStatus;
		}
	}

	/// <summary>
	/// プレイヤーのステータスです.
	/// </summary>
	public List<Player> PlayerList
	{
		get
		{
			return mPlayerList;
		}
	}

	/// <summary>
	/// 相手のパーティのレベルです.
	/// </summary>
	public int OpponentPartyLv
	{
		get
		{
			return mOpponentPartyLv;
		}
	}

	/// <summary>
	/// 相手のステータスです.
	/// </summary>
	public PvpStatus OpponentStatus
	{
		get
		{
			return mOpponentStatus;
		}
	}

	/// <summary>
	/// 相手のステータりリストです.
	/// </summary>
	public List<Opponent> OpponentList
	{
		get
		{
			return mOpponentList;
		}
	}

	/// <summary>
	/// 背景のテクスチャです.
	/// </summary>
	public Texture2D BackGroundImage
	{
		get
		{
			return mBackGroundImage;
		}
	}

	/// <summary>
	/// バトル開始APIのレスポンスです.
	/// </summary>
	public BeginPvpBattleResponse BeginBattleResponse{
		get
		{
			return mBeginPvpBattleResponse;
		}
	}

	/// <summary>
	/// ロードに必要なものをセットアップします.
	/// </summary>
	/// <returns>コルーチン用のIEnumerator</returns>
	public IEnumerator PreLoad()
	{
		// バトル開始のAPIを呼び出す(再開の場合は一時保存されたバトルを取得する)
		LazyTask<BeginPvpBattleResponse> lazyBegin = mIsRestart ? BattlePvpScene.CallGetTmpBattle() : BattlePvpScene.CallBeginBattle(
			mMyPartyLv, 
			mOpponentPartyId,
			mOpponentPartyLv, 
			mItemList,
			mUsePvpItem
		);

		// Captured by the Catch handler below, and left null when the call succeeds.
		Exception lazyBeginError = null;

		// The loop polls the Catch-wrapped task once per frame. The error, if any, is read from
		// the captured variable, not from the task.
		LazyTask<WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse> lazyGetTask = lazyBegin.Catch((Exception error) =>
		{
			lazyBeginError = error;
		});
		while (!lazyGetTask.IsCompleted) yield return null;

		if (lazyBeginError != null)
		{
			// On failure the response and all party fields stay unset.
			mException = lazyBeginError;
			// エラーを起こしたので、ここで処理を止める
			yield break;
		}
		mBeginPvpBattleResponse = lazyBegin.Result;

		// The player's own party id is taken from the server response, not from the constructor:
		// a PvP party is the player's one, named by the player id as the rival's is.
		mMyPartyId = mBeginPvpBattleResponse.player_battle_info.player_id;

		mErrorCode = 0;	// エラーなし

		// The using block disposes the loader when the coroutine finishes or breaks out early.
		using (AssetLoader assetLoader = new AssetLoader())
		{
			// 自分のパーティに入っているカードを取得しておく
			List<Data.Player.Card> playerCards = CreateCardList(mBeginPvpBattleResponse.player_battle_info.pvp_party); //　自分のパーティに編成されているカードリスト取得
			// Both lists are in slot order and keep null entries for empty slots, which are
			// skipped when queuing assets.
			List<Data.Player.Card> opponentCards = CreateCardList(mBeginPvpBattleResponse.rival_battle_info.pvp_party); //　相手のパーティに編成されているカードリスト取得

			// 使用するリソースのロード
			playerCards.Where(card => null != card).ToList().ForEach(card =>
			{
				MstCardInfo cardInfo = MasterData.Get<MstCardInfo>(card.CardId);
				// The voice record is looked up only for a nonzero voice id. The special skill is
				// taken by SkillLevel − 1, so skill level 1 reads index 0.
				MstCardVoice cardVoice = (cardInfo.mci_voice_id != 0u) ? MasterData.Get<MstCardVoice>(cardInfo.mci_voice_id.ToString()) : null;
				MstSpecialSkill specialSkill = CharacterAbstract.GetSpecialSkill(cardInfo, card.SkillLevel - 1);

				// Player cards also queue the battle panel image; opponent cards below do not.
				assetLoader.Add(
					cardInfo.GetSDCharPath(),
					cardInfo.GetIconPath(),
					cardInfo.GetUnisonCutinPath(),
					cardInfo.GetBattlePanelImagePath()
				);
				assetLoader.Add<GameObject>(cardInfo.GetSkillCutinPath());
				if (null != cardVoice)
				{
					// Null voice keys are dropped before queuing.
					assetLoader.Add(new string[]{
						cardVoice.GetSortieVoiceKey(),
						cardVoice.GetFinishVoiceKey(),
						cardVoice.GetDeathVoiceKey(),
						cardVoice.GetUnisonVoiceKey(),
					}.Where(e => null != e).ToArray());
				}
				if (specialSkill.GetVoiceKey() != null)
				{
					assetLoader.Add(specialSkill.GetVoicePath());
				}
			});
		
		
			opponentCards.Where(card => null != card).ToList().ForEach(card =>
			{
				Data.Gen.MstCardInfo cardInfo = MasterData.Get<MstCardInfo>(card.CardId);
				Data.Gen.MstCardVoice cardVoice = (cardInfo.mci_voice_id != 0u) ? MasterData.Get<MstCardVoice>(cardInfo.mci_voice_id.ToString()) : null;
				MstSpecialSkill specialSkill = CharacterAbstract.GetSpecialSkill(cardInfo, card.SkillLevel - 1);
				
				assetLoader.Add(
					cardInfo.GetSDCharPath(),
					cardInfo.GetIconPath(),
					cardInfo.GetUnisonCutinPath()
				);
				assetLoader.Add<GameObject>(cardInfo.GetSkillCutinPath());
				if (null != cardVoice)
				{
					assetLoader.Add(new string[]{
						cardVoice.GetSortieVoiceKey(),
						cardVoice.GetFinishVoiceKey(),
						cardVoice.GetDeathVoiceKey(),
						cardVoice.GetUnisonVoiceKey(),
					}.Where(e => null != e).ToArray());
				}
				if (specialSkill.GetVoiceKey() != null)
				{
					assetLoader.Add(specialSkill.GetVoicePath());
				}
			});

			// プレイヤーの情報を生成したオブジェクトにいれる
			LazyTask<List<Player>> cardsTask = CreateParty<Player>(playerCards, "Character_", assetLoader); 
			// プレイヤー情報の生成
			mPlayerList = null;
			LazyTask<List<Player>> cardListTask = cardsTask.Map(cards =>
			{
				// The Map callbacks store each party list as it is produced, for the waits below.
				mPlayerList = cards;
				return mPlayerList;
			});

			// 相手のリソースを生成したオブジェクトにいれる
			LazyTask<List<Opponent>> opponentTask = CreateParty<Opponent>(opponentCards, "Enemy_", assetLoader);
			// 相手情報の生成
			mOpponentList = null;
			LazyTask<List<Opponent>> opponentListTask = opponentTask.Map(cards =>
			{
				mOpponentList = cards;
				return mOpponentList;
			});

			// Every asset is accepted and progress and errors are ignored; the loop below waits
			// only for IsComplete.
			assetLoader.LoadAsync(
				(asset) => true,
				(exec) => {},
				(errors) => {},
				() => {

				}
			);
			while (!assetLoader.IsComplete()) yield return null;
			assetLoader.UnloadAllLoadedAsset();

			// ステータスの作成
			mPlayerStatus = CreateStatus(mBeginPvpBattleResponse.player_battle_info);
			mOpponentStatus = CreateStatus(mBeginPvpBattleResponse.rival_battle_info);

			// キャラクターの生成
			mPlayerList = null;
			// The opponent party is awaited first, then the player's. Each wait ends when its list
			// arrives or an error is stored. CreateParty takes five frames.
			opponentListTask.Subscribe(list => mOpponentList = list, (exception) => mException = exception);
			while(mOpponentList == null && mException == null) yield return null;
			cardListTask.Subscribe(list => mPlayerList = list, (exception) => mException = exception);
			while(mPlayerList == null && mException == null) yield return null;
			// On an error the method stops before clearing the background.
			if (mException != null) yield break;

			mBackGroundImage = null;
		}
	}

	/// <summary>
	/// リソースの解放を行います.
	/// </summary>
	public void Dispose()
	{
		// Always disposes managed state; there is no finalizer path here.
		Dispose(true);
	}

	/// <summary>
	/// リソースの解放を行います.
	/// </summary>
	/// <param name="disposing"></param>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			mBackGroundImage = null;

			if (mOpponentList != null)
			{
				// Destroy is passed each character component, and then the list is cleared and
				// released.
				mOpponentList.ForEach((Battle.Pvp.Opponent c) => UnityEngine.Object.Destroy(c));
				mOpponentList.Clear();
				mOpponentList = null;
			}

			if (mPlayerList != null)
			{
				mPlayerList.ForEach((Battle.Pvp.Player c) => UnityEngine.Object.Destroy(c));
				mPlayerList.Clear();
				mPlayerList = null;
			}

			mOpponentStatus = null;
			mPlayerStatus = null;
		}
		// Called on every Dispose path, so the runtime skips finalization for this object.
		System.GC.SuppressFinalize(this);
	}

	/// <summary>
	/// ステータスクラスを生成します.
	/// </summary>
	/// <param name="data">レスポンスのデータ.</param>
	/// <returns>生成したステータスクラス.</returns>
	protected PvpStatus CreateStatus( BeginPvpBattleResponse.PlayerBattleInfo data )
	{
		// ステータスの生成
		PvpStatus status = new PvpStatus();
		// 名前の設定
		status.Name = data.player_name;
		// グレードの設定
		status.Grade = data.grade_id;
		// 軍の名前の設定
		status.LeagueName = data.league_name;
		// 部隊の名前の設定
		status.ForceName = data.pvp_party.name;
		// 部隊レベルの設定
		status.ForceLevel = data.pvp_party.party_lv;

		return status;
	}

	/// <summary>
	/// カードのリストを作成します.
	/// </summary>
	/// <param name="party">生成元のパーティデータ.</param>
	/// <returns>作成したリスト</returns>
	protected List<Data.Player.Card> CreateCardList(BeginPvpBattleResponse.PvpParty party)
	{
		List<Data.Player.Card> list = new List<Data.Player.Card>();
		// The party_info keys are slot numbers held as strings. They are sorted numerically, so
		// "10", "2" and "1" become 1, 2 and 10, where a string sort would give 1, 10 and 2.
		List<KeyValuePair<string, BeginPvpBattleResponse.PartyInfo>> kvList = new List<KeyValuePair<string, BeginPvpBattleResponse.PartyInfo>>(party.party_info);
		kvList.Sort((KeyValuePair<string, BeginPvpBattleResponse.PartyInfo> a, KeyValuePair<string, BeginPvpBattleResponse.PartyInfo> b ) => 
		{
			return int.Parse(a.Key) - int.Parse(b.Key);
		});
		kvList.ForEach((KeyValuePair<string, BeginPvpBattleResponse.PartyInfo> kvMember) =>
		{
			BeginPvpBattleResponse.PartyInfo member = kvMember.Value;
			// A null member becomes a null card, so list positions still match the slots.
			Data.Player.Card card = (null == member) ? null : new Data.Player.Card
			{
				Id = member.p_card_id,
				CardId = member.card_id.ToString()
				,
				Level = member.card_level,
				MaxLevel = member.card_max_level,
				Exp = member.card_exp,
				SkillLevel = member.card_special_skill
			};

			// Each member makes one entry, so the list has as many entries as party_info.
			list.Add(card);
		});

		return list;
	}

	/// <summary>
	/// リストからキャラクリストを生成します.
	/// </summary>
	/// <param name="cards">生成元</param>
	/// <param name="prefix">生成時のキャラクターのプレフィックス</param>
	/// <param name="loader">リソースを取得するローダー.</param>
	/// <returns>構築したリスト</returns>
	protected LazyTask<List<T>> CreateParty<T>(List<Data.Player.Card> cards, string prefix, AssetLoader loader) where T : CharacterAbstract
	{
		List<T> partyList = new List<T>();
		int localId = 0;
		int cardCount = cards.Count;
		// Fills exactly five slots, one per frame. Cards past the fifth are ignored.
		return Observable.EveryUpdate().Take(5).Do(counter =>
		{
			int i = (int)counter;
			// Slots past the card count, or holding no card, are filled with null.
			if (i >= cardCount || cards[i] == null)
			{
				partyList.Add(null);
			}
			else
			{
				Data.Player.Card card = cards[i];
				// localId counts only characters that were created. For cards A, null and B the
				// objects are named Enemy_0 and Enemy_1, while their slot indices are 0 and 2.
				GameObject instance = new GameObject(string.Format("{0}{1}", prefix, localId));
				// The characters are made before the battle scene loads and are the context's until Dispose.
				UnityEngine.Object.DontDestroyOnLoad(instance);
				// The body is made inactive at the origin by CreateInstanceFromPrefab and then
				// parented under the named holder.
				GameObject body = CreateInstanceFromPrefab(loader.Get(MasterData.Get<MstCardInfo>(card.CardId).GetSDCharPath()));
				T character = body.AddComponent<T>();
				body.transform.parent = instance.transform;
				body.transform.localPosition = UnityEngine.Vector3.zero;
				body.transform.localScale = UnityEngine.Vector3.one;
				if (null != character)
				{
					// Setup gets both the sequential local id and the slot index i.
					character.Setup(localId++, i, instance, card, loader, mBeginPvpBattleResponse);

					partyList.Add(character);
				}
			}
		}).Select((_) => partyList).ToLazyTask();
	}

	/// <summary>
	/// プレハブから新しいインスタンスを生成します.
	/// </summary>
	/// <param name="prefab">元となるプレハブ.</param>
	/// <returns>生成したインスタンス</returns>
	protected UnityEngine.GameObject CreateInstanceFromPrefab(UnityEngine.Object prefab)
	{
		// Resets position, scale and rotation and returns the clone inactive.
		GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;

		Transform tran = instance.transform;
		tran.localPosition = UnityEngine.Vector3.zero;
		tran.localScale = UnityEngine.Vector3.one;
		tran.localRotation = UnityEngine.Quaternion.identity;
		instance.SetActive(false);
		return instance;
	}

	/// <summary>
	/// バトル背景のパスを生成します.
	/// </summary>
	/// <param name="name">生成に使う名前.</param>
	/// <returns></returns>
	protected string GetBgPath(string name)
	{
		// GetBgPath("X") returns "Battle/BattlePvp/X".
		return (string.Format("Battle/BattlePvp/{0}", name));
	}
}
