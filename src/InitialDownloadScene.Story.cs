using System.Collections;
using UniRx;
using UnityEngine;

/// <summary>
/// The story shown while the first download runs: one page per background, with its text in
/// StoryLabel; each tap on the screen turns to the next page, and after the last comes the first.
/// </summary>
public partial class InitialDownloadScene
{
	[Multiline]
	public string[] StoryTexts;

	private IEnumerator UpdateStoryTextRoutine()
	{
		var texts = StoryTexts ?? new string[0];
		var pageCount = Mathf.Max(Backgrounds.Length, texts.Length);
		if (pageCount == 0)
		{
			yield break;
		}

		var page = 0;
		ShowStoryPage(page, texts);

		var tapped = false;
		onTapScreen.Subscribe(_ => tapped = true);
		while (true)
		{
			while (!tapped)
			{
				yield return null;
			}
			tapped = false;

			page = (page + 1) % pageCount;
			ShowStoryPage(page, texts);
		}
	}

	private void ShowStoryPage(int page, string[] texts)
	{
		for (int i = 0; i < Backgrounds.Length; i++)
		{
			Backgrounds[i].gameObject.SetActive(i == page);
		}
		if (page < texts.Length)
		{
			StoryLabel.text = texts[page];
		}
	}
}
