/*
 * Dialog shown when the player holds more character cards than their capacity. Init must run
 * first: it stores the target and writes the overflow count into the label. Each button plays a
 * sound and then opens box expansion, limit break or selling.
 */
using System.Text.RegularExpressions;
using Data;
using UnityEngine;

public class QuestCharacterOverDialog : MonoBehaviour
{
	[SerializeField]
	private UILabel text;
	
	private Transform mTarget;
	
	public void Init(Transform target){
		mTarget = target;
		// Example: 105 cards with capacity 100 gives 5, which replaces the literal "$count" in the
		// label's current text.
		var over = PlayerData.Card.Count - PlayerData.Status.CardCapacity;
		text.text = Regex.Replace(text.text, "\\$count", over.ToString());
	}
	
	public void OnClickExpand(){
		SoundManager.Play(SoundID.SE_0002);
		// The dialog is destroyed only after a successful expansion; on cancel it stays open. The
		// expansion scene is given the target's root transform.
		CharacterBoxExpansionScene.Open(
			delegate{
				// 更新後にこのダイアログは破棄する
				Destroy(gameObject);
			},
			delegate{
				// キャンセル時は何もしない
			},
			mTarget.root);
	}
	
	public void OnClickLimitBreak(){
		SoundManager.Play(SoundID.SE_0002);
		// The dialog is destroyed before the scene change, and the new scene gets a context built
		// from null.
		Destroy(gameObject);
		SceneManager.ChangeScene<LimitBreakSelectBaseSceneContext>(
			"LimitBreakSelectBaseScene",
			new LimitBreakSelectBaseSceneContext(null),
			false);		
	}
	
	public void OnClickSell(){
		SoundManager.Play(SoundID.SE_0002);
		Destroy(gameObject);
		SceneManager.ChangeScene<CharacterSellSceneContext>(
			"CharacterSellScene",
			new CharacterSellSceneContext(null),
			false);
	}
}
