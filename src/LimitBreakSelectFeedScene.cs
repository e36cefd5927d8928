/*
 * Lets the player pick up to SelectionMaxCount feed cards for the base card held in the context.
 * CheckState sorts each card into one State from the base card, the party members, protection and
 * the current feedCards; UpdateIcon draws that state and OnTapCard acts on it. UpdateInfo sums
 * LimitBreakSolver results over every feed card, clamps them to the base card's remaining level
 * and skill room, and makes a label blink red when its limit is reached. Because Full depends on
 * how many cards are selected and Selected icons show their position, each change to feedCards is
 * followed by refreshing the icons whose state could have changed. OK and back both return to
 * LimitBreakScene with the base card and feed list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class LimitBreakSelectFeedScene : MonoBehaviour, IScene<LimitBreakSelectFeedSceneContext>
{
	public CardListView ListView;
	public PlayerCardIcon ListCardPrefab;
	public CardListSortDialog SortDialog;
	public UILabel SortLabel;
	public UILabel UpCountMaxLabel;
	public UILabel UpCountMinLabel;
	public UILabel SelectionCountLabel;
	public UILabel SkillLabel;

	/// <summary>
	/// Deferred LINQ query: it is enumerated again on every Contains call in CheckState, so it
	/// follows the party contents at the time of the check.
	/// </summary>
	IEnumerable<Data.Player.Card> partyMembers;
	Dictionary<Data.Player.Card, PlayerCardIcon> iconDict;
	LimitBreakSelectFeedSceneContext mContext;
	/// <summary>
	/// Cap on feedCards; the Full state and the refresh-everything branches compare against it.
	/// </summary>
	int SelectionMaxCount = 5;

	enum State {
		Base,
		OtherAttribute,
		OtherSkill,
		SkillLimited,
		UsingParty,
		Protected,
		Selected,
		Full,
		Selectable,
	}

	public LimitBreakSelectFeedSceneContext Context { get { return mContext; } }

	public void SetContext(LimitBreakSelectFeedSceneContext context) { mContext = context; }

	public IEnumerator Init()
	{
		// 編成中
		partyMembers = PlayerData.Party.Values.Concat (new[] { PlayerData.PvpParty })
				.SelectMany (x => x.GetMembers ())
				.Where (x => x != null);

		iconDict = new Dictionary<Data.Player.Card, PlayerCardIcon>();

		ListView.Init(ListCardPrefab.gameObject, (go, card) =>
		{
			var icon = go.GetComponent<PlayerCardIcon>();
			icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture, UpdateIcon);
			icon.SetEvents(OnTapCard, OpenDetail);
			iconDict[card] = icon;
		});

		SortLabel.text = ListView.GetSortName();
		// 編成中＞PvP編成中
		ListView.SetPriorityCards (
			PlayerData.Party.Values.Concat (new[] { PlayerData.PvpParty })
			.SelectMany (x => x.GetMembers ())
			.Where (x => x != null)
		);

		UpdateInfo();
		CommonUI.BackButton.AddCallback(OnTapBack, true);
		yield break;
	}

	/// <summary>
	/// The checks run in order and the first match wins: for example a protected card sitting in a
	/// party reports UsingParty, and a selected card that later becomes protected reports
	/// Protected, not Selected.
	/// </summary>
	State CheckState(Data.Player.Card card)
	{
		var cardInfo = card.GetInfo();
		var baseMaster = mContext.baseCard.GetMaster ();
		var baseCardInfo = mContext.baseCard.GetInfo();
		if (mContext.baseCard == card)
		{
			return State.Base;
		}
		else if (cardInfo.mci_card_type_id == (uint)CardType.SUPPORT && cardInfo.mci_attribute_id != baseCardInfo.mci_attribute_id)
		{
			// A support card of a different attribute from the base card cannot be used.
			return State.OtherAttribute;
		}
		else if (mContext.baseCard.MaxLevel >= baseMaster.mcs_limitlevel &&
					cardInfo.mci_card_type_id != (uint)CardType.SUPPORT && cardInfo.mci_id != baseCardInfo.mci_id)
		{
			// support カード以外では、同じノーマルカードでないと合成できません
			return State.OtherSkill;
		}
		else if (mContext.baseCard.SkillLevel >= baseCardInfo.GetLimitSkillLevel() && cardInfo.mci_card_type_id == (uint)CardType.SUPPORT)
		{
			// Once the base card's skill is at its limit, support cards are refused.
			return State.SkillLimited;
		}
		else if (partyMembers.Contains (card))
		{
			return State.UsingParty;
		}
		else if (card.Protected)
		{
			return State.Protected;
		}
		else if (mContext.feedCards.Contains(card))
		{
			return State.Selected;
		}
		else if (mContext.feedCards.Count >= SelectionMaxCount)
		{
			return State.Full;
		}
		else
		{
			return State.Selectable;
		}
	}

	void UpdateIcon(PlayerCardIcon icon, Data.Player.Card card)
	{
		switch (CheckState(card))
		{
		case State.Base:
			icon.SetOverlay("base_icon");
			break;
		case State.OtherAttribute:
			icon.SetBlackCover(true);
			icon.SetOverlay("hokazokusei_icon");
			break;
		case State.OtherSkill:
			icon.SetBlackCover(true);
			icon.SetOverlay("lv_max_icon");
			break;
		case State.SkillLimited:
			icon.SetBlackCover(true);
			icon.SetOverlay("skill_limits_icon");
			break;
		case State.UsingParty:
			icon.SetBlackCover(true);
			icon.SetOverlay("shiyouchu_icon");
			break;
		case State.Protected:
			icon.SetBlackCover(true);
			break;
		case State.Selected:
			// The overlay is numbered by list position, so the first selected card gets
			// "check1_icon"; removing an earlier card shifts the later numbers, which is why
			// deselecting redraws the remaining selected icons.
			var i = mContext.feedCards.IndexOf(card);
			icon.SetOverlay(string.Format("check{0}_icon", i + 1));
			break;
		case State.Full:
			icon.SetBlackCover(true);
			break;
		}

		// The lock and new markers are drawn on top of whatever state overlay was set above.
		if (card.Protected)
		{
			icon.LockIcon.gameObject.SetActive(true);
		}

		if (card.NewFlag)
		{
			icon.NewIcon.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Example: limit level 80 and MaxLevel 75 give lv 5; two feed cards with upCountMax 3 and
	/// upCountMin 0 sum to 6 and 0, so max is clamped to 5 and blinks red. With SkillLevel 2, a
	/// limit of 4 and three skill ups, the total 5 is clamped to 4, the label shows a gain of 2 and
	/// blinks.
	/// </summary>
	void UpdateInfo()
	{
		var baseMaster = mContext.baseCard.GetMaster();
		var maxUpCount = 0;
		var minUpCount = 0;
		var maxSkillCount = mContext.baseCard.SkillLevel;
		var limitSkillCount = mContext.baseCard.GetInfo().GetLimitSkillLevel();
		var lv = baseMaster.mcs_limitlevel - mContext.baseCard.MaxLevel;

		foreach (var feedCard in mContext.feedCards)
		{
			var result = LimitBreakSolver.MathProbability(mContext.baseCard, feedCard);
			maxUpCount += result.upCountMax;
			minUpCount += result.upCountMin;
			maxSkillCount += result.skillUp;
		}

		if (maxSkillCount > limitSkillCount)
			maxSkillCount = (int)limitSkillCount;

		if (maxUpCount > lv)
		{
			maxUpCount = (int)lv;
			// The minimum is pulled down only when the maximum was clamped, so min never shows
			// above max.
			if (minUpCount > maxUpCount)
			{
				minUpCount = maxUpCount;
			}
		}

		UpCountMaxLabel.text = string.Format("{0}", maxUpCount);
		UpCountMinLabel.text = string.Format("{0}", minUpCount);
		SelectionCountLabel.text = string.Format("{0}/{1}", mContext.feedCards.Count, SelectionMaxCount);
		// Shows the skill gain, not the resulting skill level.
		SkillLabel.text = string.Format("{0}", maxSkillCount - (int)mContext.baseCard.SkillLevel);

		if (maxUpCount == lv)
		{
			SetRedBlink(UpCountMaxLabel);
		}
		else
		{
			DestroyBlink(UpCountMaxLabel);
		}

		if (minUpCount == lv)
		{
			SetRedBlink(UpCountMinLabel);
		}
		else
		{
			DestroyBlink(UpCountMinLabel);
		}

		if (maxSkillCount == limitSkillCount)
		{
			SetRedBlink(SkillLabel);
		}
		else
		{
			DestroyBlink(SkillLabel);
		}
	}

	void SetRedBlink(UIWidget target)
	{
		// Does nothing when a tween already exists, so repeated UpdateInfo calls neither stack
		// tweens nor overwrite the saved start colour.
		if (target.gameObject.GetComponent<TweenColor>() != null) return;

		var tween = target.gameObject.AddComponent<TweenColor>();
		tween.from = target.color;
		tween.to = Color.red;
		tween.style = UITweener.Style.PingPong;
	}

	void DestroyBlink(UIWidget target)
	{
		var tween = target.gameObject.GetComponent<TweenColor>();
		if (tween == null) return;

		// Puts back the colour saved in tween.from before removing the tween, so the label does
		// not keep a red-tinted colour from mid-blink.
		target.color = tween.from;
		Object.Destroy(tween);
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		mContext.Dispose();
		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		// Back passes feedCards on just like OK, so the selection made here is kept.
		var context = new LimitBreakSceneContext (mContext, mContext.baseCard, mContext.feedCards);
		SceneManager.ChangeScene <LimitBreakSceneContext> ("LimitBreakScene", context);
	}

	public void OnTapSort()
	{
		SoundManager.Play(SoundID.SE_0002);
		SortDialog.Open(type => {
			SoundManager.Play(SoundID.SE_0002);
			SortLabel.text = ListView.GetSortName();
		});
	}

	public void OnTapOK()
	{
		SoundManager.Play(SoundID.SE_0002);
		var context = new LimitBreakSceneContext (mContext, mContext.baseCard, mContext.feedCards);
		SceneManager.ChangeScene <LimitBreakSceneContext> ("LimitBreakScene", context);
	}

	public void OnTapReset()
	{
		SoundManager.Play(SoundID.SE_0002);
		// At the cap every unselected icon was drawn as Full, so all icons need redrawing; below
		// it only the selected icons change.
		if (mContext.feedCards.Count >= SelectionMaxCount)
		{
			mContext.feedCards.Clear();

			foreach (var icon in iconDict.Values)
			{
				icon.NotifyUpdate();
			}
		}
		else
		{
			// The selected icons are copied into an array before Clear, because a lazy Select over
			// feedCards would find nothing once the list is emptied.
			var selectedIcons = mContext.feedCards.Select(x => iconDict[x]).ToArray();

			mContext.feedCards.Clear();

			foreach (var icon in selectedIcons)
			{
				icon.NotifyUpdate();
			}
		}

		UpdateInfo();
	}

	public void OnTapCard(Data.Player.Card card)
	{
		switch (CheckState(card))
		{
		case State.Base:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.OtherAttribute:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.OtherSkill:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.SkillLimited:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.UsingParty:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.Protected:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.Selected:
			SoundManager.Play(SoundID.SE_0006);
			if (mContext.feedCards.Count >= SelectionMaxCount)
			{
				// Dropping below the cap turns every Full icon back into Selectable, so all icons
				// are redrawn.
				mContext.feedCards.Remove(card);
				foreach (var icon in iconDict.Values)
				{
					icon.NotifyUpdate();
				}
			}
			else
			{
				// Below the cap only the removed card and the remaining selected cards, whose
				// numbers may have shifted, need redrawing.
				mContext.feedCards.Remove(card);
				iconDict[card].NotifyUpdate();
				foreach (var icon in mContext.feedCards.Select(x => iconDict[x]))
				{
					icon.NotifyUpdate();
				}
			}
			UpdateInfo();
			break;
		case State.Full:
			SoundManager.Play(SoundID.SE_0007);
			break;
		case State.Selectable:
			SoundManager.Play(SoundID.SE_0006);
			// Reaching the cap with this card turns every other unselected icon into Full, so all
			// icons are redrawn.
			mContext.feedCards.Add(card);
			iconDict[card].NotifyUpdate();
			if (mContext.feedCards.Count >= SelectionMaxCount)
			{
				foreach (var icon in iconDict.Values)
				{
					icon.NotifyUpdate();
				}
			}
			UpdateInfo();
			break;
		}
	}

	public void OpenDetail(Data.Player.Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(card, () => {

			iconDict[card].NotifyUpdate();
			// If the card was protected in the detail view while selected, it is dropped from
			// feedCards with the same redraw rules as a tap that deselects it.
			if (card.Protected && mContext.feedCards.Contains(card))
			{
				if (mContext.feedCards.Count >= SelectionMaxCount)
				{
					mContext.feedCards.Remove(card);
					foreach (var icon in iconDict.Values)
					{
						icon.NotifyUpdate();
					}
				}
				else
				{
					mContext.feedCards.Remove(card);
					iconDict[card].NotifyUpdate();
					foreach (var icon in mContext.feedCards.Select(x => iconDict[x]))
					{
						icon.NotifyUpdate();
					}
				}
				UpdateInfo();
			}
		});
	}
}
