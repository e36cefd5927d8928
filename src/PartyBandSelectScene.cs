/*
 * Lets the player fill the five party slots from their card list and save the result. SetContext
 * must run before Init: it reads the party's members into Members and sums their team cost into
 * totalCost, which Init and every later handler read. Each tap goes through CheckState, which
 * decides whether the card is removed, added to the first empty slot, or refused. After any
 * change, MemberChanged recomputes the cost, refreshes the list icons and slot icons and rewrites
 * the cost label. FixSelection checks for a leader and the cost cap, then sends all five slot ids
 * to the server before returning to the party edit scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UniRx;
using Data;
using Data.Gen;

public class PartyBandSelectScene : MonoBehaviour, IScene, IScene<PartyBandSelectSceneContext>
{
    public CardListView CardView;
    public PlayerCardIcon CardPrefab;
    public CardListSortDialog SortDialog;
    public UILabel SortLabel;
    public PlayerCardIcon[] MemberCards;
    public GameObject MessageDialog;
    public UILabel CostLabel;

    private PartyBandSelectSceneContext mContext;
    /// <summary>
    /// Maps each card to the list icon built for it, so OpenDetail can refresh that icon after the
    /// detail view closes.
    /// </summary>
    private Dictionary<Data.Player.Card, PlayerCardIcon> iconDict;

    public PartyBandSelectSceneContext Context => mContext;

    public void SetContext(PartyBandSelectSceneContext context)
    {
        mContext = context;
        Members = PlayerPartyExtension.GetMembers(mContext.party);
        totalCost = Members.Where(x => x != null).Sum(x => (int)x.GetInfo().mci_teamcost);
    }

    public IEnumerator Init()
    {
        iconDict = new Dictionary<Data.Player.Card, PlayerCardIcon>();

        // Each list entry gets updateCard as its refresh callback, so the overlay it shows depends
        // on the current Members and totalCost.
        CardView.Init(CardPrefab.gameObject, (go, card) =>
        {
            var icon = go.GetComponent<PlayerCardIcon>();
            icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture, updateCard);
            icon.SetEvents(OnTapCard, OpenDetail);
            iconDict[card] = icon;
        });

        SortLabel.text = CardView.GetSortName();

        MemberChanged();
        
        CommonUI.BackButton.AddCallback(() => OnTapBack(), true);

        yield break;
    }

    void MemberChanged()
    {
        totalCost = Members.Where(x => x != null).Sum(x => (int)x.GetInfo().mci_teamcost);
        foreach(PlayerCardIcon icon in iconDict.Values) icon.NotifyUpdate();

        // Members is indexed by slot, so it must hold at least as many entries as MemberCards has
        // slots.
        foreach (int i in Enumerable.Range(0, MemberCards.Length))
        {
            var member = Members[i];
            if (member == null)
            {
                // Empty slots are reset with no card and no texture, but they still receive tap
                // events, which OnTapCard and OpenDetail ignore for null.
                MemberCards[i].Init(null, null, null);
            }
            else
            {
                MemberCards[i].Init(member, mContext.Get(member.GetInfo().GetIconPath()) as Texture, null);
            }

            MemberCards[i].SetEvents(card => OnTapCard(card), card => OpenDetail(card));
        }
    {
        int bonusCost = PlayerData.Status.GetPartyCostBonus();
        // Shows the cost as used/limit, where the limit is the base party cost plus the bonus; for
        // example 48/55 with a base of 50 and a bonus of 5.
        CostLabel.text = $"{totalCost}/{PlayerData.Status.PartyCost + bonusCost}";
    }
    }

    enum State
    {
        Leader,
        Member,
        SameID,
        CostOver,
        Full,
        Joinable,
    }

    /// <summary>
    /// The checks run in a fixed order, so the first match wins. A card already in a slot is always
    /// Leader or Member. Otherwise a duplicate CardId outranks cost, and cost outranks a full
    /// party: with a limit of 55, totalCost 50 and a card cost of 6, 56 &gt; 55 gives CostOver even
    /// with a slot free. A card cost of 5 gives 55, passes, and the card is Joinable only if a slot
    /// is null.
    /// </summary>
    State CheckState(Data.Player.Card card)
    {
        var cardInfo = card.GetInfo();

        if (Members.Contains(card))
        {
            // Slot 0 is the leader slot.
            return Members[0] == card ? State.Leader : State.Member;
        }

        if (Members.Where(x => x != null).Any(x => x.CardId == card.CardId))
        {
            return State.SameID;
        }

        if (totalCost + cardInfo.mci_teamcost > PlayerData.Status.PartyCost + PlayerData.Status.GetPartyCostBonus())
        {
            return State.CostOver;
        }

        if (!Members.Contains(null))
        {
            return State.Full;
        }

        return State.Joinable;
    }

    void updateCard(PlayerCardIcon icon, Data.Player.Card card)
    {
        var state = CheckState(card);

        switch (state)
        {
            case State.Leader:
                icon.SetOverlay("leader_icon");
                break;
            case State.Member:
                // Member here means index 1 or higher, since index 0 was handled as Leader.
                var index = Members.IndexOf(card);
                icon.SetOverlay($"sentaku{index}_icon");
                break;
            case State.SameID:
                icon.SetBlackCover(true);
                icon.SetOverlay("douitsu_icon");
                break;
            case State.CostOver:
                icon.SetBlackCover(true);
                icon.SetOverlay("costover_icon");
                break;
            // Joinable needs no case here: it gets neither overlay nor cover.
            case State.Full:
                icon.SetBlackCover(true);
                break;
        }

        // member以外で選べなくなっているアイコン (SameID, CostOver, Full) は、グレーアウトの代わりに暗くする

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
        yield break;
    }

    public IEnumerator Dispose()
    {
        mContext.Dispose();
        yield break;
    }

    public List<Data.Player.Card> Members { get; private set; }
    public int totalCost { get; private set; }

    public void OnTapSort()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);
        SortDialog.Open(type =>
        {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            SortLabel.text = CardView.GetSortName();
        });
    }

    public void OnTapOK()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);
        FixSelection();
    }

    public void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003, false, 2);
        var ctx = new PartyEditSceneContext(mContext);
        ctx.party = mContext.party;
        SceneManager.ChangeScene("PartyEditScene", ctx, false);
    }

    /// <summary>
    /// Both refusals only show a dialog and leave the selection as it is.
    /// </summary>
    private void FixSelection()
    {
        if (Members[0] == null)
        {
            // リーダーを選択しなければならない
            var dialog = CommonUI.OpenDialog(this.MessageDialog, null, true).GetComponent<MessageDialog>();
            dialog.SetMessage(string.Empty, "部隊長が設定されていません。");
            dialog.AddButton("はい", dialog.Close, "bule");
        }
        else if (totalCost > PlayerData.Status.PartyCost + PlayerData.Status.GetPartyCostBonus())
        {
            // コストが上限を超過した場合
            var dialog = CommonUI.OpenDialog(this.MessageDialog, null, true).GetComponent<MessageDialog>();
            dialog.SetMessage(string.Empty, "上限コストをオーバーしています。");
            dialog.AddButton("はい", dialog.Close, "bule");
        }
        else
        {
            // The coroutine runs as an observable. The scene changes only if it finishes without
            // throwing, and any thrown API error goes to SceneManager.ErrorHandler.
            FixSelectionRoutine().ToObservable().Subscribe(_ =>
            {
                var ctx = new PartyEditSceneContext(mContext);
                ctx.party = mContext.party;
                SceneManager.ChangeScene("PartyEditScene", ctx, false);
            },
            ex => { SceneManager.ErrorHandler(ex); });
        }
    }

    private IEnumerator FixSelectionRoutine()
    {
        using (CommonUI.ShowLoadingIndicator(false))
        {
            // Empty slots are sent as id 0. The SetPartyData call below reads indices 0 to 4, so
            // Members must have at least five entries.
            var idArray = Members.Select(x => x != null ? x.Id : 0).ToArray();

            var api = new WebAPI.Gen.SetPartyData(mContext.party.Id, idArray[0],
                idArray[1], idArray[2], idArray[3], idArray[4]);

            api.Call();

            while (!api.isDone)
                yield return null;

            if (api.error != null)
                throw api.error;

            // The local party is updated only after the server call succeeded, so a failure leaves
            // it unchanged.
            mContext.party.Leader = idArray[0];
            mContext.party.Member1 = idArray[1];
            mContext.party.Member2 = idArray[2];
            mContext.party.Member3 = idArray[3];
            mContext.party.Member4 = idArray[4];
        }
    }

    public void OnTapReset()
    {
        SoundManager.Play(SoundID.SE_0002, false, 2);
        foreach (int i in Enumerable.Range(0, Members.Count))
        {
            // Clears every slot, including the leader, so FixSelection will refuse until a new
            // leader is picked.
            Members[i] = null;
        }
        MemberChanged();
    }

    private void OnTapCard(Data.Player.Card card)
    {
        if (card == null)
        {
            return;
        }

        var state = CheckState(card);

        switch (state)
        {
            case State.Leader:
            case State.Member:
                SoundManager.Play(SoundID.SE_0006, false, 2);
                // Removing the leader leaves slot 0 null, and the next Joinable card fills it,
                // because IndexOf(null) returns the lowest empty slot.
                var index = Members.IndexOf(card);
                Members[index] = null;
                MemberChanged();
                break;
            case State.SameID:
                SoundManager.Play(SoundID.SE_0007, false, 2);
                break;
            case State.CostOver:
                SoundManager.Play(SoundID.SE_0007, false, 2);
                break;
            case State.Full:
                SoundManager.Play(SoundID.SE_0007, false, 2);
                break;
            case State.Joinable:
                SoundManager.Play(SoundID.SE_0006, false, 2);
                // CheckState returns Joinable only when Members contains null, so this index is
                // never -1.
                var index2 = Members.IndexOf(null);
                Members[index2] = card;
                MemberChanged();
                break;
        }
    }

    private void OpenDetail(Data.Player.Card card)
    {
        if (card == null) return;
        SoundManager.Play(SoundID.SE_0006, false, 2);

        // Assumes the card has an entry in iconDict, i.e. it came from the list view. The icon is
        // refreshed when the detail view closes.
        CharacterDetailScene.Open(card, () => iconDict[card].NotifyUpdate());
    }
}
