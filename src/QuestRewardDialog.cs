/*
 * Reward message dialog. Awake caches the label's text and ProductText as format templates, and
 * the Init overloads fill them with the area, the difficulty and the gift or item. Because the
 * templates are cached, a repeated Init starts from the original text.
 */
using System;
using UnityEngine;

using Quest;

public class QuestRewardDialog : MonoBehaviour
{
	[SerializeField]
	private UILabel Text;
	
	[SerializeField, Multiline]
	private string ProductText;
	
	private string mInitText;
	private string mInitProductText;
	
	public void Init(string area, string difficulty, string gift)
	{
		Text.text = String.Format(mInitText, area, difficulty, gift);
	}
	
	public void Init(string area, string difficulty, string itemName, int itemCount)
	{
		
		Text.text = String.Format(mInitProductText, area, difficulty, itemName, itemCount);
	}
	
	public void OnClickYes()
	{
		SoundManager.Play(SoundID.SE_0002);
		Destroy(gameObject);
	}
	
	void Awake()
	{
		mInitText = Text.text;
		mInitProductText = ProductText;
	}
}
