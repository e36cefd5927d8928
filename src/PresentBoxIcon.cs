/*
 * Draws a present's icon by category: category 3 shows a card icon with a level label from the
 * card master data, category 4 an item icon from the item master data, and any other category a
 * generic icon for that category.
 */
using UnityEngine;
using static WebAPI.Gen.GetUserPresentBox;

public class PresentBoxIcon : MonoBehaviour
{
	[SerializeField]
	private CharacterCardIcon cardIcon;

	[SerializeField]
	private UILabel cardLabel;

	[SerializeField]
	private GameObject itemIcon;

	[SerializeField]
	private UITexture itemTexture;

	public void SetIcon(AssetLoader assets, int category, int id, int level)
	{
		// The card widgets and the item widget switch as a pair, so exactly one of the two is
		// visible.
		cardIcon.gameObject.SetActive(category == 3);
		cardLabel.gameObject.SetActive(category == 3);
		itemIcon.gameObject.SetActive(category != 3);
		if (category == 3)
		{
			Data.Gen.MstCardInfo info = MasterData.Get<Data.Gen.MstCardInfo>(id.ToString());
			Data.Gen.MstCardStatus master = MasterData.Get<Data.Gen.MstCardStatus>(id.ToString());
			cardIcon.SetCard(info, assets.Get(info.GetIconPath()) as Texture);
			// The level label is built from the present's level and the card's max and limit
			// levels.
			cardLabel.text = RankingScene.GetCardLevelLabel(level, (int)master.mcs_maxlevel, master.mcs_limitlevel);
			return;
		}
		if (category == 4)
		{
			Data.Gen.MstItem gen = MasterData.Get<Data.Gen.MstItem>(id.ToString());
			itemTexture.mainTexture = (assets.Get(gen.GetIconPath()) as Texture);
			return;
		}
		itemTexture.mainTexture = (assets.Get(PresentBoxScene.GetCategoryIconPath(category)) as Texture);
	}
}
