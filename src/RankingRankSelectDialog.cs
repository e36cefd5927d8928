using UnityEngine;

/// <summary>
/// Lets the player jump to a block of ranks; its list has one column per block, and a column's tap
/// reloads the scene's ranking from that block's first rank.
/// </summary>
public class RankingRankSelectDialog : MonoBehaviour
{
	[SerializeField] RankingRankSelectListView listView;

	public void Init(RankingScene scene)
	{
		listView.Init(scene);
	}

	public void OnClose()
	{
		SoundManager.Play(SoundID.SE_0003);
		Close();
	}

	public void Close()
	{
		Destroy(gameObject);
	}
}
