using System.Collections;
using UniRx;
using UnityEngine;

namespace Battle.Main
{
	/// <summary>
	/// プレイヤー側スキルのチュートリアルプレイヤー. The battle tutorial's object in the scene; the
	/// scene finds it in SetupDisplayObjects and hands it out through BattleMainScene.TutorialPlayer.
	/// In the tutorial's battle steps (BattleQuest1, BattleQuest2) it shows the step's guide once the
	/// battle is under way, with the battle paused, and marks the step done when the last enemy is
	/// beaten, before the result flow reads the step in progress (the epilogue comes next).
	/// </summary>
	public class TutorialPlayer : MonoBehaviour
	{
		void Start()
		{
			StartCoroutine(Play());
		}

		IEnumerator Play()
		{
			var flag = TutorialController.GetInProgressFlag();
			if (flag != TutorialFlag.BattleQuest1 && flag != TutorialFlag.BattleQuest2)
			{
				yield break;
			}

			var scene = BattleMainScene.Instance;
			while (scene.GameStatus != BattleMainScene.GameState.ON_GAME)
			{
				yield return null;
			}

			// The battle stands still while the guide is open, as under the menu.
			Time.timeScale = 0;
			var navi = flag == TutorialFlag.BattleQuest1 ? TutorialNavi.TutorialPhase02_Battle01_Intro : TutorialNavi.TutorialPhase04_Battle01_Intro;
			yield return navi.Show().StartAsCoroutine();
			Time.timeScale = scene.TimeScale;

			while (scene.SaveInfos.CurrentEnemyIndex < scene.EnemyStatusList.Count)
			{
				yield return null;
			}
			yield return TutorialController.SendFinishFlag(flag).StartAsCoroutine();
		}
	}
}
