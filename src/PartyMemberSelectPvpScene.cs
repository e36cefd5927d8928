/*
 * Lets the player choose which of their cards fills one slot of a PvP party, given the slot index,
 * the party and a cost limit plus bonus in the context. SetContext must run before Init, since it
 * captures the members, the card in the slot and the cost totals that Init, CheckState and the
 * icon callbacks read. Tapping a usable card records its Id in selectId and returns to the party
 * edit scene. The party is only rewritten in Unload, which puts that Id in the slot and swaps it
 * out of any other slot. Dispose undoes Init's header and footer changes.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Gen;
using Data.Player;
using UniLinq;
using UnityEngine;

/// <summary>
/// Carries the party, the slot index and the cost limits into the scene, and takes over the
/// previous scene's assets, from which Init looks up icon textures.
/// </summary>
public class PartyMemberSelectPvpSceneContext : CharacterSceneContextBase
{
    public int LimitCost { get; set; }
    public int BonusCost { get; set; }

    public int index { get; set; }
    public PvpParty Party { get; set; }

    public PartyMemberSelectPvpSceneContext(CharacterSceneContextBase prev)
    {
        InheritAssetsFrom(prev);
    }
}

public class PartyMemberSelectPvpScene : MonoBehaviour, IScene<PartyMemberSelectPvpSceneContext>
{
    public CardListView cardView;
    public PlayerCardIcon IconPrefab;
    public CardListSortDialog SortDialog;
    public UILabel SortButtonLabel;
    public UILabel CostLabel;

    // scene states
    PartyMemberSelectPvpSceneContext mContext;
    public PartyMemberSelectPvpSceneContext Context { get { return mContext; } }

    public List<Card> members { get; private set; }
    public Card CurrentMember { get; private set; }
    public int CurrentMemberCost { get; private set; }
    public int CurrentTotalCost { get; private set; }

    /// <summary>
    /// Starts as the current member's Id, or 0 for an empty slot, so leaving without a pick makes
    /// Unload change nothing.
    /// </summary>
    int selectId;

    /// <summary>
    /// Filled as icons are built, and used to refresh one icon after its detail view closes.
    /// </summary>
    Dictionary<Card, PlayerCardIcon> iconDict;

    GameObject IScene.gameObject
    {
        get { return base.gameObject; }
    }

    enum State
    {
        Member, // 現在入っているメンバー
        SameID, // 同じIDを持つカード
        CostOver, // 外した場合にコストオーバーになるならダメ
        Joinable // OK!
    }

    public void SetContext(PartyMemberSelectPvpSceneContext context)
    {
        this.mContext = context;

        members = this.mContext.Party.GetMembers();
        CurrentMember = members[this.mContext.index];
        selectId = CurrentMember != null ? CurrentMember.Id : 0;

        // Cost checks subtract this slot's cost from the team total, since that card leaves when
        // another is picked.
        CurrentMemberCost = CurrentMember != null ? (int)CurrentMember.GetInfo().mci_teamcost : 0;
        CurrentTotalCost = members.Where(x => x != null).Sum(x => (int)x.GetInfo().mci_teamcost);
    }

    public IEnumerator Init()
    {
        CommonUI.Instance.Header.gameObject.SetActive(false);
        CommonUI.Instance.HeaderLobby.gameObject.SetActive(true);
        CommonUI.Instance.Footer.SetButtonsColliderEnabled(false);
        CommonUI.Instance.PvpFooterCover.gameObject.SetActive(true);

        iconDict = new Dictionary<Card, PlayerCardIcon>();

        // Callback the list view uses to set up an icon for a card; IconUpdate is handed to the
        // icon as its refresh callback.
        cardView.Init(IconPrefab.gameObject, (go, card) =>
        {
            var info = card.GetInfo();
            var script = go.GetComponent<PlayerCardIcon>();
            script.Init(card, mContext.Get(info.GetIconPath()) as Texture, IconUpdate);
            script.SetEvents(OnTapCard, OnLongPressCard);
            iconDict[card] = script;
        });

        this.SortButtonLabel.text = cardView.GetSortName();

        cardView.SetPriorityCards(members);

        // Shows the cost used without this slot; members costing 4, 3 and 5 with the slot's card
        // at 3 give 9 over LimitCost + BonusCost.
        CostLabel.text = string.Format("{0}/{1}", CurrentTotalCost - CurrentMemberCost, mContext.LimitCost + mContext.BonusCost);

        // The back button is hooked only once the tutorial's EndComment step is finished.
        if (TutorialController.IsFinished(TutorialFlag.EndComment))
        {
            CommonUI.BackButton.AddCallback(OnTapBack, true);
        }

        yield break;
    }

    State CheckState(Card card)
    {
        var info = card.GetInfo();
        // Checked first, so a card already in the party is never reported as same-ID or over cost.
        if (members.Contains(card))
        {
            return State.Member;
        }

        // A card sharing CardId with the card in this very slot is allowed, since it would replace
        // that card.
        var isCurrentMember = CurrentMember != null && CurrentMember.CardId == card.CardId;
        if (!isCurrentMember && members.Where(x => x != null).Any(x => x.CardId == card.CardId))
        {
            return State.SameID;
        }

        // Example: total 12, this slot 3, limit plus bonus 10; a card costing 2 gives 11 and is
        // over cost, one costing 1 gives 10 and is joinable.
        if (CurrentTotalCost - CurrentMemberCost + info.mci_teamcost > mContext.LimitCost + mContext.BonusCost)
        {
            return State.CostOver;
        }

        return State.Joinable;
    }

    void IconUpdate(PlayerCardIcon icon, Card card)
    {
        var state = CheckState(card);
        // Joinable cards get no overlay.
        switch (state)
        {
            case State.Member:
                icon.PvpPartyIcon.gameObject.SetActive(true);
                break;
            case State.SameID:
                icon.BlackCover.SetActive(true);
                icon.SetOverlay("douitsu_icon");
                break;
            case State.CostOver:
                icon.BlackCover.SetActive(true);
                icon.SetOverlay("costover_icon");
                break;
        }

        if (card.Protected)
        {
            icon.LockIcon.gameObject.SetActive(true);
        }

        if (card.NewFlag)
        {
            icon.NewIcon.gameObject.SetActive(true);
        }
    }

    public IEnumerator Unload()
    {
        // Party as Ids in slot order, with 0 for empty slots.
        var members = mContext.Party.GetMembers().Select(x => x != null ? x.Id : 0).ToList();
        if (selectId != members[mContext.index])
        {
            // If the chosen card sits in another slot, that slot takes this slot's Id so the two
            // swap; Ids [10,20,0,30,40] with index 2 and selectId 30 become [10,20,30,0,40].
            var index = members.IndexOf(selectId);
            if (index >= 0 && selectId != 0)
            {
                members[index] = members[mContext.index];
            }
            members[mContext.index] = selectId;

            mContext.Party.Leader = members[0];
            mContext.Party.Member1 = members[1];
            mContext.Party.Member2 = members[2];
            mContext.Party.Member3 = members[3];
            mContext.Party.Member4 = members[4];
        }

        yield break;
    }

    public IEnumerator Dispose()
    {
        CommonUI.Instance.Header.gameObject.SetActive(true);
        CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
        CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);
        CommonUI.Instance.PvpFooterCover.gameObject.SetActive(false);

        mContext.Dispose();
        yield break;
    }

    public void OnTapBack()
    {
        // Leaves selectId untouched, so Unload keeps the party as it was.
        SoundManager.Play(SoundID.SE_0003, false, 2);
        var context = new PartyEditPvpSceneContext(mContext, mContext.Party, mContext.LimitCost, mContext.BonusCost);
        SceneManager.ChangeScene<PartyEditPvpSceneContext>("PartyEditPvpScene", context, false);
    }

    public void OnTapSort()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);
        SortDialog.Open(type =>
        {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            this.SortButtonLabel.text = cardView.GetSortName();
        });
    }

    public void OnTapCard(Card card)
    {
        var state = this.CheckState(card);
        switch (state)
        {
            case State.SameID:
                SoundManager.Play(SoundID.SE_0007, false, 2);
                return;
            case State.CostOver:
                SoundManager.Play(SoundID.SE_0007, false, 2);
                return;
            // Member and Joinable both end here; picking a card already in the team moves it into
            // this slot through Unload's swap, except the leader into an empty slot.
            default:
                // Allowing this would swap the empty slot's 0 into the leader position in Unload.
                if (CurrentMember == null && members.IndexOf(card) == 0)
                {
                    SoundManager.Play(SoundID.SE_0007, false, 2);
                    return;
                }
                SoundManager.Play(SoundID.SE_0006, false, 2);
                selectId = card.Id;
                var context = new PartyEditPvpSceneContext(mContext, mContext.Party, mContext.LimitCost, mContext.BonusCost);
                SceneManager.ChangeScene<PartyEditPvpSceneContext>("PartyEditPvpScene", context, false);
                break;
        }
    }

    public void OnLongPressCard(Card card)
    {
        if (card == null)
        {
            return;
        }
        SoundManager.Play(SoundID.SE_0006, false, 2);
        CharacterDetailScene.OpenOnPVP(card, () =>
        {
            // Refreshes only this card's icon once the detail view closes.
            iconDict[card].NotifyUpdate();
        });
    }
}
