using UniRx;
using UnityEngine;

/// <summary>
/// Detail of a collection entry: the card detail dialog, for the entry's card at level 1 with the
/// highest skill level the player has opened. The entry is not an owned card, so the dialog's
/// lock buttons are hidden.
/// </summary>
public static class CollectionDetailScene
{
	public static void Open(CollectionListCard entry)
	{
		var card = new Data.Player.Card();
		card.CardId = entry.CardInfo.Id;
		card.Level = 1;
		card.MaxLevel = (int)entry.CardStatus.mcs_maxlevel;
		card.SkillLevel = entry.SkillLevel;
		CharacterDetailScene.Open(card);

		// The dialog appears some frames after Open, so this polls each frame until it exists and
		// then hides the lock buttons once.
		Observable
			.EveryUpdate()
			.Select(_ => Object.FindObjectOfType<CharacterDetailScene>())
			.SkipWhile(x => x == null)
			.Take(1)
			.Subscribe(detail =>
			{
				detail.LockButton.gameObject.SetActive(false);
				detail.UnlockButton.gameObject.SetActive(false);
			});
	}
}
