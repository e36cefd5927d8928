/*
 * Shows the rare cards about to be sold as a grid of icons. Yes closes the dialog and then runs
 * the action given to Init; No only closes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RareSellDialog : MonoBehaviour
{
	public UIGrid ListView;
	public PlayerCardIcon ListNodePrefab;

	System.Action onTapYes;

	public void Init(IEnumerable<Data.Player.Card> cardList, System.Func<Data.Player.Card, Texture> iconAccessor, System.Action onTapYes)
	{
		this.onTapYes += onTapYes;

		foreach (var card in cardList)
		{
			var go = NGUITools.AddChild(ListView.gameObject, ListNodePrefab.gameObject);
			var icon = go.GetComponent<PlayerCardIcon>();
			// A null refresh callback is passed, so these icons only display their card.
			icon.Init(card, iconAccessor(card), null);
			// NGuiのオブジェクトはできてからlayerの設定をしないと反映されないのでここでセット
			NGUITools.SetChildLayer(go.transform, gameObject.layer);
		}

		ListView.Reposition();
	}

	public void OnTapYes()
	{
		SoundManager.Play(SoundID.SE_0002);
		// Unity's Destroy takes effect later in the frame, so the callback below still runs.
		Close();
		
		if (onTapYes != null)
		{
			onTapYes();
		}
	}

	public void OnTapNo()
	{
		SoundManager.Play(SoundID.SE_0003);
		Close();
	}

	public void Close()
	{
		Destroy(gameObject);
	}
}
