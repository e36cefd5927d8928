/*
 * Runs the party-editing screen. Init builds a PartySelector over the player's parties, creating
 * each column through the callback given to it, and registers a selection handler. Each selection
 * stores the party in the context and redraws totals, leader skill, cost, arrows and page dots.
 * Name editing and auto-select call web APIs and update the local party only on success. Other
 * taps change scene with a context built from the current one. On Unload, if the chosen party is
 * not the main party, SelectParty is called and the SelectFlag values are swapped to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Data;
using Data.Gen;
using Data.Player;
using UniLinq;
using UniRx;
using UnityEngine;
using WebAPI.Gen;

public class PartyEditScene : MonoBehaviour, IScene, IScene<PartyEditSceneContext>
{
	/// <summary>
	/// Maximum number of characters that ApplyNameRule keeps from a typed party name.
	/// </summary>
	private static readonly int NameLengthLimit = 12;

    public PartyEditSceneContext Context { get { return mContext; } }

    public GameObject ColumnPrefab;
    public PartySelector PartySelector;
    public UILabel PartyNameLabel;
    [Obsolete]
    public UILabel PartyIndexLabel;
    public UILabel PageLabel;
    public UILabel LeaderSkillLabel;
    public UILabel LeaderSkillTextLabel;
    public UILabel TotalAttackLabel;
    public UILabel PartyRankLabel;
    public UILabel UnisonRankLabel;
    public UILabel TotalCostLabel;
    public UILabel GradeBonusLabel;
    public UIWidget LeftArrow;
    public UIWidget RightArrow;
    public GameObject[] PageDots;
    public GameObject NameDialog;
    public UIInput NameInputField;

	public GameObject AutoSelectDialogPrefab;
	public MessageDialog MessageDialogPrefab;

    /// <summary>
    /// Set by SetContext. Init, Unload, Dispose and every tap handler read it, so SetContext has to
    /// be called before any of them.
    /// </summary>
    private PartyEditSceneContext mContext;

    public void SetContext(PartyEditSceneContext context)
    {
        mContext = context;
    }

    public IEnumerator Init()
    {
        // Snapshot of the parties. Its order defines partyIndex, the page label, the arrows and
        // the page dots.
        List<Party> parties = PlayerData.Party.Values.ToList();
        PartySelector.Init(parties, ColumnPrefab, (obj, party, card, index) => {
            PartyEditSceneSelectorColumn column = obj.GetComponent<PartyEditSceneSelectorColumn>();
            column.Init(this, party, card, index);
        });

        PartySelector.onSelectParty += (party) =>
        {
            mContext.party = party;

            // Empty slots are null and are filtered out, so the attack and cost sums count only
            // filled slots.
            var members = party.GetMembers().Where(x => x != null);
            int partyIndex = parties.IndexOf(party);
            long totalAttack = members.Sum(x => x.GetAttack());
            long totalCost = members.Sum(x => x.GetInfo().mci_teamcost);

            // The leader skill is looked up only when the leader id exists in PlayerData.Card.
            // Otherwise both skill labels are cleared.
            MstLeaderSkill leaderSkill = PlayerData.Card.ContainsKey(party.Leader) ? MasterData.Get<MstLeaderSkill>(PlayerData.Card[party.Leader].GetInfo().mci_leaderskill_id.ToString()) : null;

            int bonus = PlayerData.Status.GetPartyCostBonus();

            PartyNameLabel.text = String.Format("{0}", party.Name);
            // The page number is one-based: the first of three parties shows "1/3".
            PageLabel.text = String.Format("{0}/{1}", partyIndex + 1, parties.Count);
            LeaderSkillLabel.text = leaderSkill != null ? leaderSkill.mls_name : String.Empty;
            LeaderSkillTextLabel.text = leaderSkill != null ? leaderSkill.mls_text : String.Empty;
            TotalAttackLabel.text = String.Format("{0}", totalAttack);
            PartyRankLabel.text = String.Format("{0}", party.GetRank());
            UnisonRankLabel.text = String.Format("{0}", party.GetUnisonRank());
            // Capacity is the base PartyCost plus the grade bonus. For example, members costing 38
            // with PartyCost 40 and bonus 5 show "38/45".
            TotalCostLabel.text = String.Format("{0}/{1}", totalCost, PlayerData.Status.PartyCost + bonus);
            // The bonus text appears only when the bonus is nonzero.
            GradeBonusLabel.text = bonus != 0 ? String.Format("階級効果＋{0}", bonus) : String.Empty;

            // Arrows are hidden at either end. With a single party, both are hidden.
            LeftArrow.alpha = partyIndex == 0 ? 0 : 1;
            RightArrow.alpha = partyIndex + 1 == parties.Count ? 0 : 1;

            // Only the dot at partyIndex is active. If there are more parties than dots, no dot
            // lights for the later ones.
            foreach (var set in PageDots.Select((dot, i) => new { dot, i }))
            {
                set.dot.SetActive(set.i == partyIndex);
            }
        };

        PartySelector.CenterOn(Context.party);


        // The back button callback is registered only once the EndComment tutorial step is
        // finished.
        if(TutorialController.IsFinished(TutorialFlag.EndComment))
        {
            CommonUI.BackButton.AddCallback(OnTapBack, true);
        }
        yield break;
    }

    public IEnumerator Unload()
    {
        var currentParty = PlayerData.Status.GetMainParty();
        // Compared by reference. When the edited party already is the main party, no request is
        // made.
        if (currentParty != mContext.party)
        {
            var api = new SelectParty(mContext.party.Id);
            api.Call();
            while (!api.isDone) yield return null;

            // Errors are thrown before the flags change, so local flags are updated only after the
            // server accepted the selection.
            if (api.error != null) throw api.error;

            // Mirrors the server change locally: the old main party is cleared and the edited
            // party is marked as main.
            currentParty.SelectFlag = 0;
            mContext.party.SelectFlag = 1;
        }
    }

    public IEnumerator Dispose()
    {
        mContext.Dispose();
        yield break;
    }

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003, false, 2);
		SceneManager.ChangeScene<CharacterMenuSceneContext>(
			"CharacterMenuScene",
			new CharacterMenuSceneContext(mContext));
	}

    public void OnTapEditName()
    {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		GameObject go = CommonUI.OpenDialog(NameDialog);
        UIInput uiInput = go.GetComponentInChildren<UIInput>();
        // Prefills the dialog's input with the current party name.
        uiInput.value = mContext.party.Name;
    }

    public void OnTapEditNameOK(UIInput inputField)
    {
		SoundManager.Play(SoundID.SE_0002, false, 2);
        // The cleaned value is written back into the field, so the user sees what would be sent.
        inputField.value = ApplyNameRule(inputField.value, NameLengthLimit);
        // A name that is empty after cleaning shows a message and leaves the name dialog open.
        if (inputField.value.Length == 0)
        {
            string title = string.Empty;
            string message = "部隊名が入力されていません。";

            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
            dialog.SetMessage(title, message);
            dialog.AddButton("OK", dialog.Close, "bule");

            return;
        }
        // An unchanged name closes the dialog (the input's parent) without calling the server.
        if (mContext.party.Name == inputField.value)
        {
            inputField.transform.parent.gameObject.SetActive(false);
            return;
        }

        // Captured so the success handler stores exactly the name that was sent.
        var newName = inputField.value;
        var api = new SetPartyName(mContext.party.Id, newName);
        api.Call();
        var indicator = CommonUI.ShowLoadingIndicator();
        // Finally disposes the loading indicator on both success and error.
        api.ToObservable().Finally(indicator.Dispose).Subscribe(
            _ => {
                mContext.party.Name = newName;
                PartyNameLabel.text = newName;
                inputField.transform.parent.gameObject.SetActive(false);
            },
            ex => {
                WebAPI.WebAPIException apiException = ex as WebAPI.WebAPIException;
                if (apiException != null)
                {
                    string message = string.Empty;
                    // Only the listed error codes map to a message dialog. Other codes and
                    // non-WebAPIException errors fall through to SceneManager.ErrorHandler.
                    switch (apiException.ErrorCode)
                    {
                    case 90101:
                        message = "不正な文字が含まれています。";
                        break;
                    case 90102:
                    case 90103:
                        message = "部隊名が正しく入力されていません。";
                        break;
                    case 90505:
                        message = "20文字以内で入力してください。";
                        break;
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab.gameObject).GetComponent<MessageDialog>();
                        dialog.SetMessage(string.Empty, message);
                        dialog.AddButton("OK", dialog.Close, "bule");
                        return;
                    }
                }
                SceneManager.ErrorHandler(ex);
            });
	}

	/// <summary>
	/// Strips NGUI symbols and line breaks, cuts the result to limitLength, then trims it. Because
	/// trimming follows the cut, the result can be shorter than the limit: with a limit of 12, "
	/// 0123456789ABC" becomes " 0123456789A" and then "0123456789A" (11 characters).
	/// </summary>
	string ApplyNameRule(string name, int limitLength)
	{
		name = NGUIText.StripSymbols(name);
		name = Regex.Replace(name, @"[\r\n]", string.Empty);
		name = name.Substring(0, Mathf.Min(name.Length, limitLength));
		name = name.Trim();
		return name;
	}


	#region DebugAutoSelect
	/// <summary>
	/// Opens the auto-select dialog and hooks AutoSelect to its onTap event.
	/// </summary>
	public void OnTapAutoSelect()
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		GameObject dialog = CommonUI.OpenDialog(AutoSelectDialogPrefab);
		AutoSelectDialog autoSelectDialog = dialog.GetComponent<AutoSelectDialog>();
		autoSelectDialog.onTap += AutoSelect;
	}

	void AutoSelect(AutoSelectDialog.SelectType type)
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		// Best maps to 0 and Attr0 through Attr4 map to 1 through 5. This number is passed to the
		// solver.
		int attr = 0;
		switch (type)
		{
		case AutoSelectDialog.SelectType.Best:	attr = 0;	break;
		case AutoSelectDialog.SelectType.Attr0:	attr = 1;	break;
		case AutoSelectDialog.SelectType.Attr1:	attr = 2;	break;
		case AutoSelectDialog.SelectType.Attr2:	attr = 3;	break;
		case AutoSelectDialog.SelectType.Attr3:	attr = 4;	break;
		case AutoSelectDialog.SelectType.Attr4:	attr = 5;	break;
		}
		// Uses the same cost capacity that TotalCostLabel shows.
		List<Card> members = PartyEditoAutoSelectSolver.Solve(attr, PlayerData.Status.PartyCost + PlayerData.Status.GetPartyCostBonus());
		// Slot 0 is the leader and slots 1 to 4 are members. An empty slot is sent as id 0. Five
		// list entries are read.
		var api = new SetPartyData(mContext.party.Id, members[0] != null ? members[0].Id : 0, members[1] != null ? members[1].Id : 0, members[2] != null ? members[2].Id : 0, members[3] != null ? members[3].Id : 0, members[4] != null ? members[4].Id : 0);
		api.Call();
		CommonUI.WaitWithIndicator(api.ToObservable().AsUnitObservable(), () => {
			// The local party is updated only after the request finishes. Then this scene is
			// reloaded with the same party so everything redraws.
			mContext.party.Leader  = members[0] != null ? members[0].Id : 0;
			mContext.party.Member1 = members[1] != null ? members[1].Id : 0;
			mContext.party.Member2 = members[2] != null ? members[2].Id : 0;
			mContext.party.Member3 = members[3] != null ? members[3].Id : 0;
			mContext.party.Member4 = members[4] != null ? members[4].Id : 0;
			SceneManager.ChangeScene<PartyEditSceneContext>(
				"PartyEditScene",
				new PartyEditSceneContext(mContext)
				{
					party = mContext.party
				});
		});
	}
	#endregion

	public void OnTapSelectBand()
    {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		SceneManager.ChangeScene<PartyBandSelectSceneContext>(
			"PartyBandSelectScene",
			new PartyBandSelectSceneContext(mContext)
            {
				party = mContext.party
			});
    }

	public void OnTapMember(int index)
	{
        // Fires the tutorial trigger before the scene change.
        TutorialController.Trigger("SelectMember");

		SoundManager.Play(SoundID.SE_0006, false, 2);
		// index tells the member selection scene which slot is being replaced.
		SceneManager.ChangeScene<PartyMemberSelectSceneContext>(
			"PartyMemberSelectScene",
			new PartyMemberSelectSceneContext(mContext)
			{
				party = mContext.party,
				index = index
			});
	}

	public void OpenDetail(Card card)
	{
		// Empty slots have no card, so a long press on them does nothing.
		if (card == null)
			return;
		SoundManager.Play(SoundID.SE_0006, false, 2);
		CharacterDetailScene.Open(card);
	}
}
