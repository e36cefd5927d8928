/*
 * On click, plays a sound and asks the league scroll view to move to this column.
 */
using UnityEngine;

public class RankingLeagueColumn : MonoBehaviour {

	[SerializeField]
	RankingLeagueScrollView ScrollView;

	public void OnClick() {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		ScrollView.SetMovePosition (transform);
	}
}
