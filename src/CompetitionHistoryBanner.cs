/*
 * Fills one battle-history banner from a server history entry: player, party, league, ranking and
 * win/loss labels, a rank icon, a relative battle-date label, a win or loss sprite and a leader
 * card icon. Several labels use their inspector-set text as a format template, so Init must run
 * once per banner. Tapping the card icon opens the character detail scene and starts a coroutine
 * that waits for that scene to appear and then hides its voice and loupe controls.
 */
using System.Collections;
using static WebAPI.Gen.GetPvpBattleHistory;

public class CompetitionHistoryBanner : UnityEngine.MonoBehaviour
{
	#region Label
	/// <summary>経過日数が1日以内の時に出すテキスト</summary>
	[UnityEngine.SerializeField]
	string ZeroDayText;
	/// <summary>勝利時に出すスプライト</summary>
	[UnityEngine.SerializeField]
	string VictorySpriteName;
	/// <summary>敗北時に出すスプライト</summary>
	[UnityEngine.SerializeField]
	string DefeatSpriteName;
	/// <summary>プレイヤーの名前</summary>
	[UnityEngine.SerializeField]
	UILabel PlayerName;
	/// <summary>パーティのレベル</summary>
	[UnityEngine.SerializeField]
	UILabel TeamLevel;
	/// <summary>パーティの名前</summary>
	[UnityEngine.SerializeField]
	UILabel TeamName;
	/// <summary>リーグの名前</summary>
	[UnityEngine.SerializeField]
	UILabel LeagueName;
	/// <summary>ランキングの順位</summary>
	[UnityEngine.SerializeField]
	UILabel RankingNumber;
	/// <summary>ランキングのポイント</summary>
	[UnityEngine.SerializeField]
	UILabel RankingPoint;
	/// <summary>総戦闘回数の勝利、敗北</summary>
	[UnityEngine.SerializeField]
	UILabel TotalCount;
	/// <summary>最終ログイン○日前</summary>
	[UnityEngine.SerializeField]
	UILabel LoginName;
	/// <summary>ランクのアイコン</summary>
	[UnityEngine.SerializeField]
	UISprite RankIcon;
	#endregion Label
	/// <summary>勝敗結果を表示するスプライト</summary>
	[UnityEngine.SerializeField]
	UISprite Result;
	public void Init(GetPvpBattleHistoryResponse.BattleHistoryList list, UnityEngine.Texture iconTexture)
	{
		#region バトル結果のプレイヤー情報
		// プレイヤーの名前
		PlayerName.text = list.player_info.player_name;
		// パーティのレベル
		TeamLevel.text = list.player_info.party_lv.ToString();
		// パーティの名前
		TeamName.text = list.player_info.party_name;
		// リーグの名前
		LeagueName.text = list.league_name;
		// ランキングの順位
		RankingNumber.text = list.player_info.rank.ToString();
		// ランキングのポイント
		RankingPoint.text = string.Format(RankingPoint.text, list.player_info.ranking_point);
		// 総戦闘回数の勝利、敗北
		TotalCount.text = string.Format(TotalCount.text, list.player_info.win_count, list.player_info.lose_count);
		// ランクのアイコン
		RankIcon.spriteName = string.Format("rank_icon_{0}", list.player_info.grade_id);
		RankIcon.MakePixelPerfect();
		// 最終ログイン○日前
		var ts = WebAPI.Time.Now - list.battle_date;
		var dayNumber = ts.TotalDays;
		// Only gaps of more than one day show a count, and it is floored: 2.7 days shows 2 and 1.5
		// shows 1. A gap of one day or less, including a negative one, shows ZeroDayText instead.
		if (dayNumber > 1)
		{
			LoginName.text = string.Format(LoginName.text, UnityEngine.Mathf.FloorToInt((float)dayNumber));
		}
		else
		{
			LoginName.text = ZeroDayText;
		}
		#endregion バトル結果のプレイヤー情報
		// 勝敗結果を表示するスプライト
		switch (list.status)
		{
			// 敗北
			case 0:
				// Statuses other than 0 and 1 match no case and leave the result sprite as it was
				// set in the prefab.
				Result.spriteName = DefeatSpriteName;
				Result.MakePixelPerfect();
				break;
			// 勝利
			case 1:
				Result.spriteName = VictorySpriteName;
				Result.MakePixelPerfect();
				break;
		}
		// 汎用カードアイコン。
		var card = new Data.Player.Card();
		// The leader's data is copied into a player card model so the shared card icon can display
		// it; the card ID is stored as a string.
		card.CardId = list.leader_info.card_id.ToString();
		card.Level = list.leader_info.level;
		card.MaxLevel = list.leader_info.max_level;
		card.Exp = list.leader_info.exp;
		card.SkillLevel = list.leader_info.sp_skill_lv;
		var button = GetComponentInChildren<PlayerCardIcon>();
		button.Init(card, iconTexture);
		button.SetEvents(null, (x) =>
		{
			CharacterDetailScene.OpenOnPVP(x);
			StartCoroutine(DisableDetailIcons());
		});
	}

	/// <summary>
	/// Polls once per frame until a CharacterDetailScene object exists, since it may not be present
	/// yet right after OpenOnPVP. The coroutine ends early only if the banner's object is disabled
	/// or destroyed.
	/// </summary>
	IEnumerator DisableDetailIcons()
	{
		var detail = UnityEngine.Object.FindObjectOfType<CharacterDetailScene>();
		while (detail == null)
		{
			yield return null;
			detail = UnityEngine.Object.FindObjectOfType<CharacterDetailScene>();
		}
		detail.Voice.gameObject.SetActive(false);
		detail.Loupe.gameObject.SetActive(false);
	}
}
