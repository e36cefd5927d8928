/*
 * Fills one row of the PvP ranking list from a GetPvpRankingDataList entry and opens the leader
 * card's detail when asked. Init works like RankingListColumn's but adds team level, party name,
 * league name and win/loss counts. It puts the same background sprite on both halves and reuses
 * RankingScene's level-label helper. ContainsIcon compares x directly in this row's local space.
 */
using static WebAPI.Gen.GetRankingInfo;
using UnityEngine;

public class RankingPvpListColumn : MonoBehaviour 
{
	/// <summary>
	/// 背景
	/// </summary>
	[SerializeField]
	private UISprite backgroundL;

	/// <summary>
	/// 背景
	/// </summary>
	[SerializeField]
	private UISprite backgroundR;

	/// <summary>
	/// アイコン
	/// </summary>
	[SerializeField]
	private CharacterCardIcon icon;

	/// <summary>
	/// レベルラベル
	/// </summary>
	[SerializeField]
	private UILabel levelLabel;

	[SerializeField]
	private UILabel rankLabel;

	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private UILabel pointLabel;

	/// <summary>
	/// 順位アイコン
	/// </summary>
	[SerializeField]
	private UISprite rankIcon;

	/// <summary>
	/// チームレベル
	/// </summary>
	[SerializeField]
	private UILabel teamLevel;

	/// <summary>
	/// チーム名
	/// </summary>
	[SerializeField]
	private UILabel teamName;

	/// <summary>
	/// リーグ名
	/// </summary>
	[SerializeField]
	private UILabel leagueName;

	/// <summary>
	/// 総勝敗数
	/// </summary>
	[SerializeField]
	private UILabel totalCount;

	/// <summary>
	/// 本来の列番目
	/// </summary>
	public int index;

	/// <summary>
	/// シーン
	/// </summary>
    private RankingPvpScene scene;

	/// <summary>
	/// ユーザー情報
	/// </summary>
	private WebAPI.Gen.GetPvpRankingDataList.GetPvpRankingDataListResponse.RankingInfo info;

    public void Init(RankingPvpScene scene, WebAPI.Gen.GetPvpRankingDataList.GetPvpRankingDataListResponse.RankingInfo info)
	{
		this.scene = scene;

		// The server's index is kept so that a list can order rows by it.
		this.index = info.index;

		this.info = info;

		var card = MasterData.Get<Data.Gen.MstCardInfo>(info.leader_card_id.ToString());

        this.icon.SetCard(card, scene.Context.assets.Get(card.GetIconPath()) as Texture);

		this.levelLabel.text = RankingScene.GetCardLevelLabel(info.leader_card_level, info.leader_card_max_level, MasterData.Get<Data.Gen.MstCardStatus>(info.leader_card_id.ToString()).mcs_limitlevel);

		// Unlike the standard list, the rank is shown as a bare number.
		this.rankLabel.text = info.rank.ToString();

		this.nameLabel.text = info.player_name;
		
		this.pointLabel.text = string.Format ("{0} pt", info.point.ToString ());

		teamLevel.text = info.player_level.ToString ();
		teamName.text = info.party_name;
		leagueName.text = info.league_name;

		// Shows wins and losses as two counts in one label.
		totalCount.text = string.Format ("{0}勝 {1}敗", info.pvp_win, info.pvp_lose);

		// The own-row highlight needs a positive user_rank and an index equal to user_index.
		var my_rank = scene.Context.getPvpRankingDataListResponse.user_rank;
		var my_id = scene.Context.getPvpRankingDataListResponse.user_index;

		// バーの設定
		var sprite = RankingPvpScene.GetRankingSpriteName ( info.rank, my_rank > 0 && info.index == my_id );
		backgroundL.spriteName = sprite;
		backgroundR.spriteName = sprite;

		this.SetGrade();
	}

	private void SetGrade()
	{
		// The icon name is built from the raw grade value, with no MasterData lookup.
		rankIcon.spriteName = string.Format("rank_icon_{0}", info.player_grade);
	}

	/// <summary>
	/// アイコン押した時
	/// </summary>
	public void OnClick()
	{
		Debug.Log("OnClick() rank : " + this.info.rank);

		this.scene.OpenDetail(CreateCard(info));
	}

	/// <summary>
	/// アイコンを押した時に判定を返す
	/// </summary>
	/// <returns><c>true</c>, if icon was contained, <c>false</c> otherwise.</returns>
	/// <param name="x">The x coordinate.</param>
	public bool ContainsIcon(float x)
	{

		// The bounds are computed relative to this row's transform, so the caller must pass x in
		// row-local space, without negation.
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, this.icon.transform);

		return x >= bounds.min.x && x <= bounds.max.x ;
	}

	/// <summary>
	/// カード情報を作成
	/// </summary>
    private static Data.Player.Card CreateCard(WebAPI.Gen.GetPvpRankingDataList.GetPvpRankingDataListResponse.RankingInfo info)
	{
		// Builds a Card from the leader fields of the PvP entry, for the detail view.
		var card = new Data.Player.Card();
        card.CardId = info.leader_card_id.ToString();
        card.Level = info.leader_card_level;
        card.MaxLevel = info.leader_card_max_level;
        card.Exp = info.leader_card_exp;
        card.SkillLevel = info.leader_card_special_skill_level;
		return card;
	}
}
