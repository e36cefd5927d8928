using UnityEngine;

/// <summary>
/// One block of ranks in the rank select dialog, labelled by its first rank.
/// </summary>
public class RankingRankSelectListColumn : MonoBehaviour
{
	[SerializeField] UILabel label;

	RankingScene scene;
	int start;
	int count;

	public void Init(RankingScene scene, int start, int count)
	{
		this.scene = scene;
		this.start = start;
		this.count = count;
		label.text = RankingScene.GetSelectLabel(start, count);
	}

	public void OnClick()
	{
		SoundManager.Play(SoundID.SE_0002);
		scene.Reload(start, count);
	}
}
