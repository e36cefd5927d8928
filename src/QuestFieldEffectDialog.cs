/*
 * Fills a fixed set of banner slots with field effects, in list order, then repositions the grid.
 * Each slot shows an effect's name and description and colors the name's effect by UP, DOWN or Ex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using EffectType = Quest.FieldEffectType;

public class QuestFieldEffectDialog : MonoBehaviour
{
	readonly Color EffectUPColor = new Color32(0xBC, 0x00, 0x02, 0xFF);
	readonly Color EffectDownColor = new Color32(0x00, 0x6A, 0xE2, 0xFF);
	readonly Color EffectExColor = new Color32 (153, 51, 255, 255);
	
	[Serializable]
	public class EffectBanner
	{
		public Transform DisplayRoot;
		public UILabel NameLabel;
		public UILabel TextLabel;
	}
	
	public UIGrid EffectListView;
	public List<EffectBanner> Banners;
	public UIButton OKButton;
	
	public void SetData(List<Quest.FieldEffect> fieldEffects)
	{
		// EventDelegate.Set replaces any earlier handler, so calling SetData again does not stack
		// close actions.
		EventDelegate.Set(OKButton.onClick, () =>{
			// OKだったらそのまま閉じればよい
			SoundManager.Play(SoundID.SE_0002);
			gameObject.SetActive(false);
		});
		
		foreach(int i in Enumerable.Range(0, Banners.Count))
		{
			var banner = Banners[i];
			// An index past the end of the list gives null, so spare slots are hidden. Effects
			// beyond Banners.Count are never shown.
			var fieldEffect = fieldEffects.ElementAtOrDefault(i);
			if(fieldEffect == null)
			{
				// 効果が不十分な場合は非表示
				banner.DisplayRoot.gameObject.SetActive(false);
				continue;
			}
			
			banner.DisplayRoot.gameObject.SetActive(true);
			banner.NameLabel.text = fieldEffect.Text;
			banner.TextLabel.text = fieldEffect.Description;
			
			// Any other effect type leaves the color set by an earlier call.
			switch(fieldEffect.EffectType)
			{
				case EffectType.UP:
					banner.NameLabel.effectColor = EffectUPColor;
					break;
				case EffectType.DOWN:
					banner.NameLabel.effectColor = EffectDownColor;
					break;
				case EffectType.Ex:
					banner.NameLabel.effectColor = EffectExColor;
					break;
			}
		}
		
		EffectListView.Reposition();
	}
}
