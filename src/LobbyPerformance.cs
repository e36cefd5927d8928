/*
 * Draws the PvP league standing strip in a lobby panel from one mypage response. Init chooses a
 * mode from the data. A player who has not joined gets one full-width keep bar. Status 2 or 3
 * shows a cover with a message and hides the bars and cursor. Otherwise the cursor and up to five
 * league bars are laid out on a track whose x runs from +188 for rank 1 to -188 for the last rank.
 * The rank-up and rank-down icons are lit by whether border entries exist for leagues within two
 * of the player's own.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static WebAPI.Gen.GetPvpMypageData;

public class LobbyPerformance : MonoBehaviour
{
    [SerializeField] public Transform SingleMode;
    [SerializeField] public UILabel SingleModeNotice;

    public Transform InCalculatingCover;
    public Transform InReadyingCover;
    public UILabel CoverLabel;
    public UISprite RankDownIcon;
    public UISprite RankUpIcon;
    public UISprite RankDownTwiceBar;
    public UISprite RankDownBar;
    public UISprite RankKeepBar;
    public UISprite RankUpBar;
    public UISprite RankUpTwiceBar;

    public Transform BorderCursor;

    /// <summary>
    /// Track width in local units; the track is centered, so positions span -BarWidth/2 to
    /// +BarWidth/2.
    /// </summary>
    private readonly int BarWidth = 376;

    public void Init(GetPvpMypageDataResponse.MypageData mypageData)
    {
        // A non-participant has no rank to place, so the cursor is hidden and only the keep bar
        // remains, stretched over the whole track.
        if (mypageData.pvp_join_flg == 0)
        {
            RankDownTwiceBar.gameObject.SetActive(false);
            RankDownBar.gameObject.SetActive(false);
            RankKeepBar.width = BarWidth;
            RankUpBar.gameObject.SetActive(false);
            RankUpTwiceBar.gameObject.SetActive(false);
            BorderCursor.gameObject.SetActive(false);
            return;
        }

        // Status 2 swaps the strip for the calculating cover.
        if (mypageData.pvp_status == 2)
        {
            InCalculatingCover.gameObject.SetActive(true);
            CoverLabel.gameObject.SetActive(true);
            CoverLabel.text = "現在集計中です。結果をお楽しみに！";
            RankDownTwiceBar.gameObject.SetActive(false);
            RankDownBar.gameObject.SetActive(false);
            RankKeepBar.gameObject.SetActive(false);
            RankUpBar.gameObject.SetActive(false);
            RankUpTwiceBar.gameObject.SetActive(false);
            BorderCursor.gameObject.SetActive(false);
            return;
        }

        // Status 3 swaps the strip for the readying cover.
        if (mypageData.pvp_status == 3)
        {
            InReadyingCover.gameObject.SetActive(true);
            CoverLabel.gameObject.SetActive(true);
            CoverLabel.text = "現在準備中です。";
            RankDownTwiceBar.gameObject.SetActive(false);
            RankDownBar.gameObject.SetActive(false);
            RankKeepBar.gameObject.SetActive(false);
            RankUpBar.gameObject.SetActive(false);
            RankUpTwiceBar.gameObject.SetActive(false);
            BorderCursor.gameObject.SetActive(false);
            return;
        }

        // Maps rank linearly onto the track. With 101 participants, rank 1 gives -(0-0.5)*376 =
        // 188, rank 51 gives 0 and rank 101 gives -188.
        BorderCursor.localPosition = new Vector3(
            -(((float)(mypageData.rank - 1) / (mypageData.ranking_join_count - 1)) - 0.5f) * BarWidth, 0, 0);

        // Keys are league ids as strings. Sorting by border rank descending puts the entry
        // covering the largest rank numbers first, and the bar loop pairs each entry with the one
        // after it.
        var leagueBorder = mypageData.league_border_line
                                     .Select(x => new {id = int.Parse(x.Key), data = x.Value})
                                     .OrderByDescending(x => x.data.rank)
                                     .Where(x => mypageData.league_id - 2 <= x.id && x.id <= mypageData.league_id + 2)
                                     .ToList();

        // Lit only when some lower league within two steps has a border entry.
        if (leagueBorder.Any(x => x.id < mypageData.league_id))
        {
            RankDownIcon.spriteName = "Lobby_rank_bar_rankdown";
        }
        else
        {
            RankDownIcon.spriteName = "Lobby_rank_bar_rankdown_off";
        }

        // Lit only when some higher league within two steps has a border entry.
        if (leagueBorder.Any(x => x.id > mypageData.league_id))
        {
            RankUpIcon.spriteName = "Lobby_rank_bar_rankup";
        }
        else
        {
            RankUpIcon.spriteName = "Lobby_rank_bar_rankup_gray";
        }

        List<UISprite> bars = new[] {RankDownTwiceBar, RankDownBar, RankKeepBar, RankUpBar, RankUpTwiceBar}.ToList();
        int keepIndex = bars.IndexOf(RankKeepBar);
        foreach (var bar in bars)
        {
            // dif runs from -2 to +2 across the bars, so each bar stands for the league at that
            // offset from the player's own.
            int dif = bars.IndexOf(bar) - keepIndex;
            if (leagueBorder.Any(x => x.id == mypageData.league_id + dif) == false)
            {
                bar.gameObject.SetActive(false);
                continue;
            }

            bar.gameObject.SetActive(true);
            var selfIndex = leagueBorder.FindIndex(x => x.id == mypageData.league_id + dif);
            // The first entry in the sorted list starts at the bottom of the ranking, so the
            // participant count is used as its start instead of its own border rank.
            var selfRank = selfIndex != 0 ? leagueBorder[selfIndex].data.rank : mypageData.ranking_join_count;
            // The last entry runs up to rank 1.
            var nextRank = selfIndex + 1 < leagueBorder.Count ? leagueBorder[selfIndex + 1].data.rank : 1;
            var selfPosition =
                -(((float)(selfRank - 1) / (mypageData.ranking_join_count - 1)) - 0.5f) * BarWidth;
            var nextPosition = -(((float)(nextRank - 1) / (mypageData.ranking_join_count - 1)) - 0.5f) * BarWidth;
            // The bar is centered between its two ends. With 101 participants, selfRank 101 and
            // nextRank 51 map to -188 and 0, which gives center -94 and width 188.
            bar.transform.localPosition = new Vector3((nextPosition + selfPosition) * 0.5f, 0, 0);
            bar.width = Mathf.CeilToInt(nextPosition - selfPosition);
        }
    }
}
