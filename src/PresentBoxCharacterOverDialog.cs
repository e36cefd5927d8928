/*
 * Warns that taking a present would go over the card capacity and offers three ways out: expanding
 * capacity through the present box scene, or moving to the limit-break or sell scenes.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using static WebAPI.Gen.GetUserPresentBox;

public class PresentBoxCharacterOverDialog : MonoBehaviour
{
	[SerializeField]
	private UILabel text;

	private PresentBoxScene scene;

	public void Init(PresentBoxScene scene, GetUserPresentBoxResponse.PresentList list)
	{
		this.scene = scene;
		// The overflow is owned cards plus the present's count minus capacity (for example 98 + 5
		// - 100 = 3). It is written into the label wherever the text has the $count token; the
		// backslash makes the dollar sign literal.
		int num = PlayerData.Card.Count + list.count - PlayerData.Status.CardCapacity;
		text.text = Regex.Replace(text.text, "\\$count", num.ToString());
	}

	public void OnClickExpand()
	{
		SoundManager.Play(SoundID.SE_0002);
		// Destroyed before the scene is asked to open expansion, so the warning does not stay
		// underneath it.
		UnityEngine.Object.Destroy(base.gameObject);
		scene.OpenExpansionScene();
	}

	public void OnClickLimitBreak()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<LimitBreakSelectBaseSceneContext>("LimitBreakSelectBaseScene", new LimitBreakSelectBaseSceneContext(null), false);
	}

	public void OnClickSell()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene<CharacterSellSceneContext>("CharacterSellScene", new CharacterSellSceneContext(null), false);
	}
}
