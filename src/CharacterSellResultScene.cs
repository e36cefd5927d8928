using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Player;

/// <summary>
/// Context for the sale result. The sold cards are no longer in PlayerData.Card, so their icons
/// come from the assets taken over from the sell scene.
/// </summary>
public class CharacterSellResultSceneContext : CharacterSceneContextBase
{
	public CharacterSellResultSceneContext(CharacterSceneContextBase prev, List<Card> soldCards)
	{
		this.soldCards = soldCards;
		InheritAssetsFrom(prev);
	}

	public List<Card> soldCards { get; private set; }

	/// <summary>
	/// The sold cards' icons, so that the next scene does not take them over.
	/// </summary>
	protected override string[] RequireAssets
	{
		get { return soldCards.Select(x => x.GetInfo().GetIconPath()).ToArray(); }
	}
}

/// <summary>
/// Shows the cards just sold and the gold they brought; OK goes back to the sell screen.
/// </summary>
public class CharacterSellResultScene : MonoBehaviour, IScene, IScene<CharacterSellResultSceneContext>
{
	public UIGrid ListView;
	public PlayerCardIcon ListCardPrefab;
	public UILabel GoldLabel;

	CharacterSellResultSceneContext mContext;

	public void SetContext(CharacterSellResultSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		var totalGold = 0;
		foreach (var card in mContext.soldCards)
		{
			var go = NGUITools.AddChild(ListView.gameObject, ListCardPrefab.gameObject);
			go.SetActive(true);
			go.GetComponent<PlayerCardIcon>().Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture);

			// The same price as the sell screen showed: base price plus the level bonus for
			// every level above 1.
			var price = card.GetInfo().GetSellPrice();
			totalGold += (int)price.mcsp_base_price + (int)price.mcsp_level_bonus * (card.Level - 1);
		}
		// プレハブは非表示にします
		ListCardPrefab.gameObject.SetActive(false);
		ListView.Reposition();

		GoldLabel.text = string.Format("{0}", totalGold);

		CommonUI.BackButton.AddCallback(OnTapOK);

		yield break;
	}

	public IEnumerator Unload() { yield break; }

	public IEnumerator Dispose()
	{
		mContext.Dispose();
		yield break;
	}

	public void OnTapOK()
	{
		SoundManager.Play(SoundID.SE_0002);
		SceneManager.ChangeScene("CharacterSellScene", new CharacterSellSceneContext(mContext));
	}

	GameObject IScene.gameObject { get { return gameObject; } }
}
