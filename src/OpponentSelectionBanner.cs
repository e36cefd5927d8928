/*
 * Fills one rival entry of a PvP opponent list from a rival record. It rebuilds the rival's party
 * as player cards and uses the leader card for the icon. It sums a party rank score and writes
 * name, grade, party, league, ranking, points and win/loss record into labels. Tapping the icon
 * opens the character detail view, then a coroutine hides that view's voice and loupe controls
 * once it exists.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using WebAPI.Gen;

public class OpponentSelectionBanner : MonoBehaviour
{
	public UIButton Entry;
	public PlayerCardIcon Icon;
	public UISprite Grade;
	public UILabel Name;
	public UILabel PartyRank;
	public UILabel PartyName;
	public UILabel LeagueName;
	public UILabel Ranking;
	public UILabel Point;
	public UILabel Record;

	public GetPvpRivalList.GetPvpRivalListResponse.RivalList rival { get; private set; }

	public int partyRank { get; private set; }

	public void SetDisplay(AssetLoader assets, GetPvpRivalList.GetPvpRivalListResponse.RivalList rival)
	{
		this.rival = rival;

		// Party slots are sorted by numeric key, so "10" comes after "2". Each slot gets its
		// position in that order, and the cards list below shares the same order.
		var parties = rival.pvp_party.party_info.OrderBy(x => int.Parse(x.Key)).Select((x, index) => new { data = x.Value, index = index }).ToList();
		// leaderIndex is the leader slot's position, which is used directly to index cards.
		var leaderIndex = parties.FirstOrDefault(x => x.data.leader == 1).index;
		var cards = parties.Select(x => new Data.Player.Card
		{
			CardId = x.data.card_id.ToString(),
			Level = x.data.card_level,
			MaxLevel = x.data.card_max_level,
			Exp = x.data.card_exp,
			SkillLevel = x.data.card_special_skill,
		}).ToList();
		var leaderCard = cards[leaderIndex];
		// The party rank is the sum of all card rank scores rounded to an integer. For example,
		// scores 10.4 and 20.3 give 31.
		partyRank = Mathf.RoundToInt(cards.Sum(x => x.GetRankScore()));
		Icon.Init(leaderCard, assets.Get(leaderCard.GetInfo().GetIconPath()) as Texture, null);
		Icon.SetEvents(null, (card) =>
		{
			CharacterDetailScene.OpenOnPVP(card, null);
			StartCoroutine(DisableDetailIcons());
		});

		// The sprite name comes from the grade id; for example, grade 3 gives rank_icon_3.
		Grade.spriteName = string.Format("rank_icon_{0}", rival.grade_id);
		Name.text = rival.player_name;
		PartyRank.text = string.Format("{0}", partyRank);
		PartyName.text = rival.pvp_party.name;
		LeagueName.text = rival.league_name;
		Ranking.text = string.Format("{0}", rival.rank);
		Point.text = string.Format("{0}", rival.ranking_point);
		Record.text = string.Format("{0}勝 {1}敗", rival.win_count, rival.lose_count);
	}

	IEnumerator DisableDetailIcons()
	{
		var detail = FindObjectOfType<CharacterDetailScene>();
		// Polls once per frame until a CharacterDetailScene object is found, then hides its
		// controls.
		while (detail == null)
		{
			yield return null;
			detail = FindObjectOfType<CharacterDetailScene>();
		}

		detail.Voice.gameObject.SetActive(false);
		detail.Loupe.gameObject.SetActive(false);
	}
}
