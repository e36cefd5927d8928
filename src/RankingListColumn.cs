/*
 * Fills one row of the ranking list from a server RankingInfo entry and opens the leader card's
 * detail when asked. Init reads card data from MasterData and the icon texture from the scene's
 * loaded assets, and sets the labels. It picks a background that also reflects whether the row is
 * the player's own entry. RankingListView sorts rows by index, tests presses with ContainsIcon and
 * calls OnClick after a long press.
 */
using static WebAPI.Gen.GetRankingInfo;
using UnityEngine;

public class RankingListColumn : MonoBehaviour 
{
	/// <summary>
	/// 背景
	/// </summary>
	[SerializeField]
	private UISprite background;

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

	/// <summary>
	/// 順位アイコン親
	/// </summary>
	[SerializeField]
	private GameObject rankingPointRoot;

	[SerializeField]
	private UILabel rankLabel;

	[SerializeField]
	private UILabel gradeLabel;

	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private UILabel pointLabel;

	[SerializeField]
	private UILabel unitLabel;

	[SerializeField]
	private UISprite rankIcon;


	/// <summary>
	/// 本来の列番目
	/// </summary>
	public int index;

	/// <summary>
	/// シーン
	/// </summary>
    private RankingScene scene;

	/// <summary>
	/// ユーザー情報
	/// </summary>
	private GetRankingInfoResponse.RankingInfo info;

	public void Init(RankingScene scene, GetRankingInfoResponse.RankingInfo info)
	{
		this.scene = scene;

		// The server's index is stored so that RankingListView can sort rows into server order.
		this.index = info.index;

		this.info = info;

		var my_rank = scene.Context.getRankingInfoResponse.user_rank;
		var my_id = scene.Context.getRankingInfoResponse.user_index;

		var card = MasterData.Get<Data.Gen.MstCardInfo>(info.leader_card_id.ToString());

        this.icon.SetCard(card, scene.Context.assets.Get(card.GetIconPath()) as Texture);

        this.levelLabel.text = RankingScene.GetCardLevelLabel(info.card_level, info.card_max_level, MasterData.Get<Data.Gen.MstCardStatus>(info.leader_card_id.ToString()).mcs_limitlevel);

        this.rankLabel.text = info.rank + "位";

        this.nameLabel.text = info.player_name;

        this.pointLabel.text = info.point.ToString();

		this.unitLabel.text = RankingScene.GetRankingUnit(scene.Context.type);

		// The own-row highlight applies only when user_rank is positive and this entry's index
		// equals user_index.
		this.background.spriteName = RankingScene.GetRankingSpriteName(info.rank, my_rank > 0 && info.index == my_id);

		this.SetGrade();
	}

	private void SetGrade()
	{
		var data = MasterData.Get<Data.Gen.MstGrade>(this.info.player_grade.ToString());

		// The grade label is empty when MasterData has no entry, but the icon below is still named
		// from the raw grade.
		this.gradeLabel.text = data == null ? string.Empty : data.mgr_name;

		this.rankIcon.spriteName = string.Format("rank_icon_{0}", info.player_grade);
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
		// The bounds are relative to the icon's own transform; adding its parent's x moves them
		// into row space.
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(this.icon.transform);
		var left = bounds.min.x + this.icon.transform.parent.localPosition.x;
		var right = left + bounds.size.x;
		// x is negated because RankingListView passes the scroll view's x minus the press x.
		return left <= -x && -x <= right;
	}

	/// <summary>
	/// カード情報を作成
	/// </summary>
	private static Data.Player.Card CreateCard(GetRankingInfoResponse.RankingInfo info)
	{
        // Builds a Card from the leader fields only, for the detail view.
        var card = new Data.Player.Card();
        card.CardId = info.leader_card_id.ToString();
        card.Level = info.card_level;
        card.MaxLevel = info.card_max_level;
        card.Exp = info.card_exp;
        card.SkillLevel = info.card_special_skill_level;
        return card;
    }
}
