/*
 * Redirects players who finished the download step but not the prologue to the talk scene, which
 * is chained to the quest scene.
 */
using UniRx;
using System.Collections;

public class InitialDownloadSceneContext : ISceneContext
{
	public IEnumerator PreLoad()
	{
		if (TutorialController.IsFinished(TutorialFlag.Download) && !TutorialController.IsFinished(TutorialFlag.Prologue))
		{
			// MEMO : インゲーム中のプロローグチュートリアルはここでも迂回させています
			var context = new TalkSceneContext();
			context.SetNextScene("QuestScene", new QuestSceneContext(), true);
			SceneManager.ChangeScene("TalkScene", context);
		}
		yield break;
	}
}
