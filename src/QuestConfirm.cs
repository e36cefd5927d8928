/*
 * Drives the quest challenge confirmation page. On the first call after OnInit, Create caches the
 * party keys and builds one scrolling banner per party; later calls only refresh the labels and
 * the item slots. QuestScrollBanner reports page changes through OnPage, which sets mNumber, the
 * index into mPartyKeys that the condition checks, the rank display and the battle launch all
 * read. mDopingNumber and mDefenseWallNumber hold owned items minus those placed in slot buttons,
 * and purchase dialogs and WebAPI coroutines top them up. OnClickSortie checks stamina, then the
 * quest condition, then sends the party, supporter and placed items to the battle scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI;
using Battle.Main;
using Data;
using Quest;
using WebAPI.Gen;

/// <summary>
/// クエスト挑戦確認ページ
/// </summary>
public class QuestConfirm : MonoBehaviour
{
	/// <summary>
	/// 挑戦条件
	/// </summary>
	public enum CondId
	{
		/// <summary>
		/// GetIsQuestLimit compares these values with Info.condId. The value 2 has no member, so it
		/// falls to that switch's default and never restricts.
		/// </summary>
		AttributeLimit = 1,  // 属性制限
		RaceLimit = 3,       // 種族制限
		CharacterLimit = 4,  // キャラクター制限
		CharacterCost = 5,   // キャラクターコスト制限
		LeaderSkillsInvalid = 6,  // リーダーパーティ効果無効
		SameRarityLimit = 7, // 同一レアリティのみ使用可
		FollowingRarityLimit = 8, // 以下のレアリティのみ使用可
		GradeLimit = 9,      // 階級制限
	}

	/// <summary>
	/// データ
	/// </summary>
	public struct Info
	{
		/// <summary>
		/// Create stores this in mInfo. condId picks the check and condParam is its threshold.
		/// supportSelectionScene may be null, which shows "-" for support skills and sends
		/// supporter id 0 to battle.
		/// </summary>
		public Quest.QuestData data;              // 挑戦したクエストデータ
		public string title;                      // クエストタイトル
		public int consumptionStamina;            // 消費AP
		public string difficulty;                 // 難易度
		public bool isDefenseWallActive;          // 鬼の加護を使用
		public int questId;                       // クエストID
		public int areaManagerId;                 // エリアID
		public string questName;                  // クエスト名
		public int condId;                        // 挑戦条件ID
		public int condParam;                     // 挑戦条件数値
		public string condName;                   // 挑戦条件文字
		public SupportSelectionScene supportSelectionScene;  // サポーター選択シーン
	}

	/// <summary>
	/// どのタイミングで表示するか
	/// </summary>
	public enum State
	{
		/// <summary>
		/// None is the default before OnInit runs, and Create has no case for it, so Create returns
		/// false and changes nothing until OnInit sets Init.
		/// </summary>
		None = 0,
		Init,       // どこから動いても必ずInit状態から始まる
		Create,
	}

	#region SerializeField
	[SerializeField] QuestScrollBanner ScrollBanner = null;
	[SerializeField] GameObject BannerPrefab = null;
	[SerializeField] GameObject LightPrefab = null;
	[SerializeField] UILabel Page = null;
	[SerializeField] UILabel Name = null;
	[SerializeField] GameObject Target = null;
	[SerializeField] UILabel Title = null;
	[SerializeField] UILabel ConsumptionStaminaNumber = null;
	[SerializeField] UILabel Difficulty = null;
	[SerializeField] UILabel Doping = null;
	[SerializeField] UILabel DefenseWall = null;
	[SerializeField] GameObject DefenseWallOut = null;
	[SerializeField] QuestItemButton[] DopingButtons = null;
	[SerializeField] QuestItemButton DefenseWallButton = null;
	[SerializeField] QuestFlashing Flashing = null;
	[SerializeField] QuestScene Scene = null;
	[SerializeField] UILabel LeaderSkillsName = null;
	[SerializeField] UILabel LeaderSkillsContent = null;
	[SerializeField] UILabel CooperationRankContent = null;
	[SerializeField] UILabel SupportSkillsName = null;
	[SerializeField] UILabel SupportSkillsContent = null;
	[SerializeField] QuestStageList StageList = null;
	[SerializeField] GameObject MessageDialogPrefab = null;
	#endregion

	/// <summary>
	/// Party keys in enumeration order, taken on the first Create. Banner index i and mNumber both
	/// map to a party through this array.
	/// </summary>
	int[] mPartyKeys = null;

	/// <summary>
	/// The rank display uses this id to read the doping coefficient from master data.
	/// </summary>
	public int dopingId
	{
		get
		{
			return DopingId;
		}
	}

	/// <summary>
	/// DopingId and DefenseWallId are the item ids sent to battle in dopingItems. The two ProductId
	/// fields are what CallBuyProduct buys through mProductId.
	/// </summary>
	int DopingId = 501001;
	int DefenseWallId = 501002;
	int DopingProductId = 502001;
	int DefenseWallProductId = 502003;

	State mState;
	Info mInfo;
	QuestTroopsMember[] mTroopsMembers;
	/// <summary>
	/// Zero-based page index set by OnPage; it stays 0 until the first page message arrives.
	/// </summary>
	int mNumber;
	int mDefenseWallNumber;  // 鬼の加護
	int mDopingNumber;       // ドーピング
	int mProductId;     // 購入時に使うProductId
	/// <summary>
	/// Quest id from the previous Create. InitItem returns placed items only when this differs from
	/// the current quest.
	/// </summary>
	int mOldQuestId;

	public Info info
	{
		get
		{
			return mInfo;
		}
	}

	/// <summary>
	/// Quastを開く場合
	/// </summary>
	/// <param name="info"></param>
	/// <returns></returns>
	public bool Create(Info info)
	{
		mInfo = info;
		bool ret = false;
		// Init runs the full build once and then moves to Create. Later calls only refresh, so the
		// banners are never cloned twice.
		switch (mState)
		{
			// QuestStageListから開く
			case State.Init:
				// ドーピングと鬼の加護のアイコン
				mDopingNumber = 0;
				mDefenseWallNumber = 0;
				// Every doping slot gets the same icon from the asset cache in Scene.context.
				foreach (QuestItemButton dopingButton in DopingButtons)
				{
					Data.Gen.MstItem item = QuestConst.GetDopingItem();
					string assetPath = item.GetIconPath();
					dopingButton.item.GetComponent<UITexture>().mainTexture = Scene.context.Assets[assetPath] as UnityEngine.Texture;
				}

				{
					Data.Gen.MstItem item = QuestConst.GetDefenseItem();
					string assetPath = item.GetIconPath();
					DefenseWallButton.item.GetComponent<UITexture>().mainTexture = Scene.context.Assets[assetPath] as UnityEngine.Texture;
				}

				// ドーピングと鬼の加護の数字
				if (PlayerData.Item.ContainsKey(QuestConst.DopingItemID))
				{
					mDopingNumber = PlayerData.Item[QuestConst.DopingItemID].Count;
				}

				if (PlayerData.Item.ContainsKey(QuestConst.DefenseItemID))
				{
					mDefenseWallNumber = PlayerData.Item[QuestConst.DefenseItemID].Count;
				}
				ret = true;
				Target.SetActive(true);

				{
					int leaderNo = 0;
					mPartyKeys = new int[PlayerData.Party.Keys.Count];
					int idx = 0;
					foreach (var key in PlayerData.Party.Keys)
					{
						mPartyKeys[idx] = key;
						// The party with SelectFlag 1 becomes the starting page, and page 0 is
						// used if none has it. For example, keys {10,20,30} with 20 selected give
						// leaderNo 1.
						if (PlayerData.Party[key].SelectFlag == 1) leaderNo = idx;
						idx += 1;
					}
					SetInfo(mInfo);

					// The template is enabled only while ScrollBanner clones it, so the clones
					// start active while the template stays hidden.
					BannerPrefab.SetActive(true);

					// バナー
					GameObject[] banners = ScrollBanner.Create(BannerPrefab, LightPrefab, PlayerData.Party.Keys.Count, this, leaderNo);
					BannerPrefab.SetActive(false);

					// バナーにパーティ情報を入れておく
					idx = 0;
					for (int i = 0; i < PlayerData.Party.Keys.Count; i++)
					{
						var partyBanner = banners[i].GetComponent<QuestTroopsBanner>();
						partyBanner.SetParty(PlayerData.Party[mPartyKeys[i]], Flashing, Scene, this);
					}
				}

				// 部隊
				mTroopsMembers = gameObject.GetComponentsInChildren<QuestTroopsMember>();

				InitItem();
				mOldQuestId = mInfo.questId;
				mState = State.Create;
				break;
			case State.Create:
				SetInfo(mInfo);
				InitItem();
				mOldQuestId = mInfo.questId;
				ret = true;
				// InitItem may have emptied doping slots, so the rank is recomputed for the
				// current party.
				UpdateDisplayPartyRank();
				Target.SetActive(true);
				break;
		}
		return ret;
	}

	public void SetInfo(Info info)
	{	
		// 鬼の加護は防衛（初回以外）の場合のみ使用可能
		if (StageList.info.areaData.Category == Quest.AreaCategory.Defense && StageList.info.state != Quest.AreaStatus.Defense)
		{
			DefenseWallOut.SetActive(false);
			DefenseWallButton.GetComponent<Collider>().enabled = true;
		}
		else
		{
			DefenseWallOut.SetActive(true);
			DefenseWallButton.GetComponent<Collider>().enabled = false;
			// If the wall was placed when it becomes unusable, the item goes back into the count
			// before the slot is cleared.
			if (DefenseWallButton.isActive)
			{
				mDefenseWallNumber++;
				DefenseWallButton.SetActive(false);
			}
		}
		Title.text = info.title;
		ConsumptionStaminaNumber.text = info.consumptionStamina.ToString();
		Difficulty.text = info.difficulty;
		Doping.text = mDopingNumber.ToString();
		DefenseWall.text = mDefenseWallNumber.ToString();
		// With no supporter scene, or one that needs no supporter, both support labels show "-".
		if (mInfo.supportSelectionScene == null || mInfo.supportSelectionScene.isSupportUnnecessary)
		{
			SupportSkillsName.text = "-";
			SupportSkillsContent.text = "-";
		}
		else
		{
			SupportSkillsName.text = mInfo.supportSelectionScene.tapBanner.specialName;
			SupportSkillsContent.text = mInfo.supportSelectionScene.tapBanner.specialDescription;
		}
	}

	public void Delete()
	{
		Target.SetActive(false);
	}

	public void OnClickSortie()
	{
		SoundManager.Play(SoundID.SE_0002, false);
		// スタミナが足りていなかったら
		if (PlayerStatusExtension.MathAP(PlayerData.Status) < mInfo.consumptionStamina)
		{
			SetRecoveryDialog();
		}
		else if (GetIsQuestLimit(mInfo.condId, mInfo.condParam))
		{
			// Condition 9, GradeLimit, asks the player to raise their grade rather than change
			// party members.
			if (mInfo.condId == 9)
			{
				// ダイアログ
				MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
				dialog.SetMessage("制限", string.Format(
					"クエスト挑戦条件[FF0000]「{0}」[-]を満たしていません。階級を昇格させてから再挑戦してください。\n階級ポイントは、スペシャルクエストや未クリアのストーリークエストをクリアすることで獲得が可能です。", mInfo.condName));
				dialog.AddButton("OK", dialog.Close, "bule");
			}
			else
			{
				// ダイアログ
				MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
				dialog.SetMessage("制限", string.Format("クエスト挑戦条件[FF0000]「{0}」[-]を満たしていません。部隊メンバーを編成してメンバーを入れ替えてください。", mInfo.condName));
				dialog.AddButton("OK", dialog.Close, "bule");
			}
		}
		else
		{
			// ゲームに移動
			ChangeBattleScene();
		}
	}

	/// <summary>
	/// 出撃
	/// </summary>
	void OnSortie()
	{
		// Reached from the recovery dialog's yes button. With no stones it offers the shop, which
		// reopens the recovery dialog when it closes.
		if (PlayerData.Status.Stones <= 0)
		{
			SetStone(() => SetRecoveryDialog());
		}
		else
		{
			StartCoroutine(CallGen());
		}
	}

	/// <summary>
	/// ドーピングアイテムを取り出す
	/// </summary>
	void OnReleaseDoping()
	{
		SoundManager.Play(SoundID.SE_0003, false);
		// Taking the item out of the slot returns it to the count. SetDoping then re-applies
		// attack and rank for the slots still filled.
		mDopingNumber++;
		Doping.text = mDopingNumber.ToString();
		SetDoping();
	}

	/// <summary>
	/// ドーピングアイテムを入れる
	/// </summary>
	void OnAddDoping()
	{
		SoundManager.Play(SoundID.SE_0002, false);
		// A filled slot here is always DopingButtons[0]. With nothing left, a purchase dialog
		// opens instead and the slot is unchanged.
		if (mDopingNumber > 0)
		{
			mDopingNumber--;
			Doping.text = mDopingNumber.ToString();
			DopingButtons[0].SetActive(true);
		}
		else
		{
			mProductId = DopingProductId;
			SetPurchaseDialog("《鬼呪》促進薬購入", "購入", "《鬼呪》促進薬が不足しています。\n鬼呪石を[FF0000]1[-]個使用して《鬼呪》促進薬を\n購入しますか？\n\n\n所持鬼呪石[FF0000]");
		}

		SetDoping();
	}

	/// <summary>
	/// 鬼の加護を取り出す
	/// </summary>
	void OnReleaseDefenseWall()
	{
		SoundManager.Play(SoundID.SE_0003, false);
		mDefenseWallNumber++;
		DefenseWall.text = mDefenseWallNumber.ToString();
	}

	/// <summary>
	/// 鬼の加護を入れる
	/// </summary>
	void OnAddDefenseWall()
	{
		SoundManager.Play(SoundID.SE_0002, false);
		// Same flow as doping, but without SetDoping, because the wall changes neither attack nor
		// rank here.
		if (mDefenseWallNumber > 0)
		{
			mDefenseWallNumber--;
			DefenseWall.text = mDefenseWallNumber.ToString();
			DefenseWallButton.SetActive(true);
		}
		else
		{
			mProductId = DefenseWallProductId;
			SetPurchaseDialog("鬼の加護購入", "購入", "鬼の加護が不足しています。\n鬼呪石を[FF0000]1[-]個使用して鬼の加護を\n購入しますか？\n\n\n所持鬼呪石[FF0000]");
		}
	}

	public void OnInit()
	{
		// Must run before Create, since it resets the state to Init so that the next Create
		// rebuilds. It also wires each slot button to its add and release handlers.
		mState = State.Init;
		DopingButtons[0].SetEvent(OnAddDoping, OnReleaseDoping);
		DopingButtons[0].SetMessage("アイテム説明", "《鬼呪》促進薬の使用効果\n部隊全員の基礎攻撃力UP");
		DefenseWallButton.SetEvent(OnAddDefenseWall, OnReleaseDefenseWall);
		DefenseWallButton.SetMessage("アイテム説明", "バトルに敗北した場合でも、階級ポイントが\n減少することがありません。\nまた、階級ポイントが倍になります。");
	}

	public void OnPage(int number)
	{
		// number is 1-based from the banner. For example, page 2 of 3 shows "2/3" and selects
		// mPartyKeys[1].
		Page.text = number + "/" + PlayerData.Party.Keys.Count;
		mNumber = number - 1;
		Data.Player.Party party = PlayerData.Party[mPartyKeys[mNumber]];
		// Publishes the selected party through the shared scene context.
		Scene.context.Party = party;
		Name.text = party.Name;

		// リーダーのカード
		List<Data.Player.Card> members = party.GetMembers();
		// members[0] is treated as the leader, and its card's leader skill id looks up the skill
		// name and text.
		Data.Gen.MstCardInfo mci = MasterData.Get<Data.Gen.MstCardInfo>(members[0].CardId);
		Data.Gen.MstLeaderSkill leaderSkill = MasterData.Get<Data.Gen.MstLeaderSkill>(mci.mci_leaderskill_id.ToString());
		LeaderSkillsContent.text = leaderSkill.mls_text;
		LeaderSkillsName.text = leaderSkill.mls_name;
		UpdateDisplayPartyRank();
	}

	private void UpdateDisplayPartyRank()
	{
		Data.Player.Party party = PlayerData.Party[mPartyKeys[mNumber]];
		int doped = 0; // ドーピング数
		foreach (var item in DopingButtons)
		{
			if (item.isActive) doped += 1;
		}

		bool isDoping = (doped > 0);
		int displayedRank = 0;

		// mi_param is divided by 100 to give the coefficient. For example, 120 gives 1.2, which is
		// passed to GetDopedRank.
		if (isDoping)
		{
			float dopingCoef = (float)MasterData.Get<Data.Gen.MstItem>(dopingId.ToString()).mi_param / 100f;
			displayedRank = party.GetDopedRank(dopingCoef);
		}
		else displayedRank = party.GetRank();

		CooperationRankContent.text = displayedRank.ToString();
	}

	/// <summary>
	/// アイテムを持っていったままになっていたら戻す
	/// </summary>
	void InitItem()
	{
		// Reopening the same quest keeps placed items; a different quest returns them to stock and
		// resets attack.
		if (mOldQuestId != info.questId)
		{
			foreach (QuestItemButton button in DopingButtons)
			{
				if (button.isActive)
				{
					mDopingNumber++;
					Doping.text = mDopingNumber.ToString();
					button.SetActive(false);
					foreach (QuestTroopsMember member in mTroopsMembers)
					{
						member.SetAttack(QuestTroopsMember.AttackUp.None);
					}
				}
			}
			if (DefenseWallButton.isActive)
			{
				mDefenseWallNumber++;
				DefenseWall.text = mDefenseWallNumber.ToString();
				DefenseWallButton.SetActive(false);
			}
		}
	}

	/// <summary>
	/// 制限がかかっているか
	/// 　条件から見るのではなく、条件内容から現在のパーティ状態が条件を満たすかどうかを調べる。
	/// </summary>
	/// <param name="condId">条件ID</param>
	/// <param name="condParam">条件内容</param>
	/// <returns>true:制限がかかっている　false:制限がかかっていない</returns>
	bool GetIsQuestLimit(int condId, int condParam)
	{
		// LeaderSkillsInvalid and unknown ids never block. GradeLimit blocks when the player's
		// grade is below condParam, for example grade 3 against 5.
		switch (condId)
		{
			case (int)CondId.AttributeLimit:
				return GetIsAttributeLimit(condParam);
			case (int)CondId.RaceLimit:
				return GetIsRaceLimit(condParam);
			case (int)CondId.CharacterLimit:
				return GetIsCharacterLimit(condParam);
			case (int)CondId.CharacterCost:
				return GetIsCharacterCost(condParam);
			case (int)CondId.LeaderSkillsInvalid:
				return false;
			case (int)CondId.SameRarityLimit:
				return GetIsSameRarityLimit(condParam);
			case (int)CondId.FollowingRarityLimit:
				return GetIsFollowingRarityLimit(condParam);
			case (int)CondId.GradeLimit:
				return (PlayerData.Status.Grade < condParam) ? true : false;
			default:
				return false;
		}
	}

	bool GetIsAttributeLimit(int condParam)
	{
		List<Data.Player.Card> members = PlayerData.Party[mPartyKeys[mNumber]].GetMembers();
		foreach (Data.Player.Card member in members)
		{
			// Null slots are skipped, so an empty slot never violates the rule, and one
			// mismatching member is enough to block.
			if (member != null && member.GetInfo().mci_attribute_id != condParam)
			{
				return true;
			}
		}
		return false;
	}

	bool GetIsRaceLimit(int condParam)
	{
		List<Data.Player.Card> members = PlayerData.Party[mPartyKeys[mNumber]].GetMembers();
		foreach (Data.Player.Card member in members)
		{
			if (member != null && member.GetInfo().mci_race != condParam)
			{
				return true;
			}
		}
		return false;
	}

	bool GetIsCharacterLimit(int condParam)
	{
		List<Data.Player.Card> members = PlayerData.Party[mPartyKeys[mNumber]].GetMembers();
		foreach (Data.Player.Card member in members)
		{
			// Blocks when any member's level is below condParam.
			if (member != null && member.Level < condParam)
			{
				return true;
			}
		}
		return false;
	}

	bool GetIsCharacterCost(int condParam)
	{
		List<Data.Player.Card> members = PlayerData.Party[mPartyKeys[mNumber]].GetMembers();
		foreach (Data.Player.Card member in members)
		{
			// Compares each member's team cost with condParam on its own, not the party total.
			if (member != null && member.GetInfo().mci_teamcost > condParam)
			{
				return true;
			}
		}
		return false;
	}

	bool GetIsSameRarityLimit(int condParam)
	{
		List<Data.Player.Card> members = PlayerData.Party[mPartyKeys[mNumber]].GetMembers();
		foreach (Data.Player.Card member in members)
		{
			// Blocks unless every non-null member has exactly the rarity condParam.
			if (member != null && member.GetInfo().mci_rarity != condParam)
			{
				return true;
			}
		}
		return false;
	}

	bool GetIsFollowingRarityLimit(int condParam)
	{
		List<Data.Player.Card> members = PlayerData.Party[mPartyKeys[mNumber]].GetMembers();
		foreach (Data.Player.Card member in members)
		{
			// Blocks when any member's rarity is above condParam.
			if (member != null && member.GetInfo().mci_rarity > condParam)
			{
				return true;
			}
		}
		return false;
	}

	void SetRecoveryDialog()
	{
		MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
		string message = "スタミナが不足しています。\n回復するためには鬼呪石が[FF0000]1[-]個必要です。\n回復しますか？\n\n\n所持鬼呪石[FF0000]" + PlayerData.Status.Stones + "[-]個";
		dialog.SetMessage("スタミナ回復", message);
		dialog.AddButton("いいえ", null, "red");
		// "No" closes the dialog with no action. "Yes" goes to OnSortie, which spends a stone
		// through CallGen.
		dialog.AddButton("はい", OnSortie, "bule");
	}

	void SetPurchaseDialog(string title, string okText, string message)
	{
		if (PlayerData.Status.Stones <= 0)
		{
			// With no stones, the shop offer reopens this same dialog on close, using the captured
			// arguments.
			SetStone(() => SetPurchaseDialog(title, okText, message));
		}
		else
		{
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			// The message ends inside a colour tag, which the appended stone count and "[-]個"
			// close.
			dialog.SetMessage(title, message + PlayerData.Status.Stones + "[-]個");
			dialog.AddButton("いいえ", null, "red");
			dialog.AddButton(okText, () => OnPurchase(), "bule");
		}
	}


	/// <summary>
	/// 購入
	/// </summary>
	void OnPurchase()
	{
		StartCoroutine(CallBuyProduct(mProductId));
	}

	IEnumerator CallBuyProduct(int productId)
	{
		var gen = new WebAPI.Gen.BuyProduct(productId);
		// The using block keeps the loading indicator up only while the request is awaited.
		using (CommonUI.ShowLoadingIndicator(false))
		{
			gen.Call();
			while (!gen.isDone)
			{
				yield return null;
			}
		}
		if (gen.error != null)
		{
			SceneManager.ErrorHandler(gen.error);
			yield break;
		}
		var result = gen.result;

		// 鬼呪石とゴールドを更新
		PlayerData.Status.Stones = result.total_stone;
		PlayerData.Status.Gold = result.total_gold;

		// 他更新分はひとまず全部更新する
		foreach (var key in result.result_item_list.Keys)
		{
			// Keys arrive as strings. Each becomes an item id, and that item's count is
			// overwritten with the returned total.
			var id = int.Parse(key);
			var item = PlayerData.Item[id] ?? (PlayerData.Item[id] = new Data.Player.Item() { Id = id });
			item.Count = result.result_item_list[key];
		}

		// ドーピング数を更新する。
		if (PlayerData.Item.ContainsKey(QuestConst.DopingItemID))
		{
			mDopingNumber = PlayerData.Item[QuestConst.DopingItemID].Count;
			// The item in the slot is subtracted so the label shows spare items only. For example,
			// 3 owned with the slot filled shows 2.
			if (DopingButtons[0].isActive) mDopingNumber--;
			Doping.text = mDopingNumber.ToString();
		}

		if (PlayerData.Item.ContainsKey(QuestConst.DefenseItemID))
		{
			mDefenseWallNumber = PlayerData.Item[QuestConst.DefenseItemID].Count;
			if (DefenseWallButton.isActive) mDefenseWallNumber--;
			DefenseWall.text = mDefenseWallNumber.ToString();
		}
	}

	void SetStone(Action onClose)
	{
		MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
		string message = "鬼呪石が不足しています。\nショップへ移動して鬼呪石を購入しますか？\n\n\n所持鬼呪石[FF0000]" + PlayerData.Status.Stones + "[-]個";
		dialog.SetMessage("鬼呪石の購入", message);
		dialog.AddButton("いいえ", null, "red");
		// The shop hides this whole UI root while it is open, then restores it before calling
		// onClose.
		dialog.AddButton("ショップへ", () => StonePurchaseScene.Open(() => transform.root.gameObject.SetActive(false), delegate()
		{
			transform.root.gameObject.SetActive(true);
			onClose();
		}), "bule");
	}

	/// <summary>
	/// バトルシーンに遷移する
	/// </summary>
	void ChangeBattleScene()
	{
		int dopingNumber = 0;
		foreach (var item in DopingButtons)
		{
			if (item.isActive) dopingNumber += 1;
		}

		Dictionary<int, int> dopingItems = new Dictionary<int, int>();
		// dopingItems sends the number of filled slots, while the context's doping count drops by
		// one whenever any slot is filled.
		if (dopingNumber > 0)
		{
			dopingItems.Add(DopingId, dopingNumber);
			Scene.context.DopingItem.Count -= 1;
		}

		if (DefenseWallButton.isActive) // 鬼の加護
		{
			dopingItems.Add(DefenseWallId, 1);
			Scene.context.DefenseItem.Count -= 1;
		}

		// バトルシーンで使用するクエストデータをセットする
		var data = new Battle.Main.QuestInfo(
			mInfo.questId, mInfo.areaManagerId,
			StageList.info.state == Quest.AreaStatus.Defense ? (int)QuestType.FirstTime : (int)QuestType.General,
			(int)StageList.info.state, StageList.GetDifficulty(), mInfo.consumptionStamina,
			StageList.info.areaData.ChapterNo, StageList.info.areaData.ChapterName, mInfo.questName,
			(mInfo.data.QuestListData.AreaData.Category == AreaCategory.Story) && (mInfo.data.QuestListData.AreaData as AreaData).WorldID == WorldID.Infection
		);

		// バトルシーンに遷移する
		SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(data, PlayerData.Party[mPartyKeys[mNumber]].Id, mInfo.supportSelectionScene == null ? 0 : mInfo.supportSelectionScene.suppoterId, dopingItems));
	}

	/// <summary>
	/// ドーピングのセットを行う
	/// </summary>
	void SetDoping()
	{
		int dopingNumber = 0;
		foreach (var item in DopingButtons)
		{
			if (item.isActive) dopingNumber += 1;
		}
		foreach (var member in mTroopsMembers)
		{
			// The count of filled slots is cast directly to AttackUp, so that enum's values follow
			// slot counts.
			member.SetAttack((QuestTroopsMember.AttackUp)dopingNumber);
		}

		UpdateDisplayPartyRank();
	}

	IEnumerator CallGen()
	{
		using (CommonUI.ShowLoadingIndicator(false))
		{
			// Exchanges one stone. On success the stones are set from the response, the recovery
			// time is reset to now, and MaxAP is added to AP.
			var gen = new WebAPI.Gen.ExchangeStone(1, 1);
			gen.Call();
			while (!gen.isDone)
			{
				yield return null;
			}

			if (gen.error != null)
			{
				var exception = gen.error as WebAPIException;

				if (exception != null)
				{
					var errorCode = exception.ErrorCode;
					switch (errorCode)
					{
						// Error 91006 still proceeds to battle. 90303 offers the shop and then
						// shows the recovery dialog again. Other errors go to the shared handler.
						case 91006:
							ChangeBattleScene();
							break;
						case 90303:
							// 所持数不足
							SetStone(() => SetRecoveryDialog());
							break;
						default:
							SceneManager.ErrorHandler(gen.error);
							break;
					}
				}
				else
				{
					SceneManager.ErrorHandler(gen.error);
				}
			}
			else
			{
				WebAPI.Gen.ExchangeStone.ExchangeStoneResponse result = gen.result;
				PlayerData.Status.Stones = result.total_stones;
				PlayerData.Status.RecoveryTime = WebAPI.Time.Now;
				PlayerData.Status.AP += PlayerData.Status.MaxAP;
			}
		}
	}
}
