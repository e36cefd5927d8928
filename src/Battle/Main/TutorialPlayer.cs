using UnityEngine;

namespace Battle.Main
{
	/// <summary>
	/// プレイヤー側スキルのチュートリアルプレイヤー. The battle tutorial's object in the scene; the
	/// scene finds it in SetupDisplayObjects and hands it out through BattleMainScene.TutorialPlayer.
	/// </summary>
	public class TutorialPlayer : MonoBehaviour
	{
	}
}
