/*
 * Drives the PvP party edit screen. Init reads the context party's slots into members, fills the
 * party summary, builds one column per slot and binds the buttons. Member taps, auto-select and
 * band select move to other scenes that carry the same party object and cost limits, so edits are
 * kept in the context party between scenes. Back needs every slot filled and then opens the leader
 * dialog, whose OK sends the party to the server, copies it into PlayerData.PvpParty and moves to
 * the PvP lobby. Renaming cleans the name locally, sends it only when it changed, and shows a
 * dialog for known server error codes.
 */
using Data;
using Data.Gen;
using Data.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;
using WebAPI;
using WebAPI.Gen;

public class PartyEditPvpScene : MonoBehaviour, IScene, IScene<PartyEditPvpSceneContext>
{
    /// <summary>
    /// Summary labels. LeaderSkillNoFxIcon and LeaderSkillNoFxColor are used only when the leader
    /// skill's GetPropernessInPvP returns 2.
    /// </summary>
    [Serializable]
    private class UIPartyInfo
    {
        public UILabel PartyName;
        public UILabel LeaderSkillName;
        public UILabel LeaderSkillText;
        public Transform LeaderSkillNoFxIcon;
        /// <summary>
        /// Text color for the leader skill when that icon is shown; the other case uses plain
        /// white.
        /// </summary>
        public Color LeaderSkillNoFxColor = Color.white;
        public UILabel TotalAttack;
        public UILabel PartyRank;
        public UILabel UnisonRank;
        public UILabel TotalCost;
        public UILabel GradeBonus;
    }
    [Serializable]
    private class UIButtons
    {
        public UIButton Back;
        public UIButton EditName;
        public UIButton AutoSelect;
        public UIButton SelectTogether;
    }
    [Serializable]
    private class UIMembers
    {
        public UIGrid Grid;
        /// <summary>
        /// Template that SetMembersDisplay clones under Grid, once per party slot; each copy is
        /// activated after cloning.
        /// </summary>
        public PartyEditPvpSceneMemberColumn MemberColumnPrefab;
    }
    [Serializable]
    private class UIDialogs
    {
        public MessageDialog Message;
        public EditPartyNameDialog EditName;
        public AutoSelectPartyDialog AutoSelect;
        public SelectPartyLeaderDialog SelectLeader;
    }


    #region == Varidables ==

    #pragma warning disable 0649
    [SerializeField]
    private UIPartyInfo      PartyInfo;
    [SerializeField]
    private UIButtons        Buttons;
    [SerializeField]
    private UIMembers        Members;
    [SerializeField]
    private UIDialogs        Dialogs;
    #pragma warning restore 0649

    /// <summary>
    /// Must be set by SetContext before Init, because Init and every handler dereference it without
    /// a null check.
    /// </summary>
    private PartyEditPvpSceneContext mContext = null;

    /// <summary>
    /// Slot list taken once in Init. A null entry marks an empty slot, and indices below 3 are
    /// front row.
    /// </summary>
    private List<Card> members;

    #endregion


    #region == Impress from IScene ==

    public void SetContext(PartyEditPvpSceneContext context)
    {
        mContext = context;
    }

    /// <summary>
    /// Switches to the lobby header and disables footer buttons behind the PvP cover; Dispose
    /// reverses these four changes. Buttons use EventDelegate.Set, which replaces earlier handlers
    /// instead of adding more.
    /// </summary>
    public IEnumerator Init()
    {
        CommonUI.Instance.Header.gameObject.SetActive(false);
        CommonUI.Instance.HeaderLobby.gameObject.SetActive(true);
        CommonUI.Instance.Footer.SetButtonsColliderEnabled(false);
        CommonUI.Instance.PvpFooterCover.gameObject.SetActive(true);

        EventDelegate.Set(Buttons.Back.onClick, OnTapBack);
        EventDelegate.Set(Buttons.EditName.onClick, OnTapEditName);
        EventDelegate.Set(Buttons.AutoSelect.onClick, OnTapAutoSelect);
        EventDelegate.Set(Buttons.SelectTogether.onClick, OnTapSelectTogether);
        
        // Both display methods index this list, so it has to be loaded before they run.
        members = mContext.Party.GetMembers();

        SetPartyInfoDisplay();
        SetMembersDisplay();

        SoundManager.Play(SystemVoiceID.v_pvp_008);
        // The common back button goes to the same handler as the on-screen Back button, so it gets
        // the same full-party check.
        CommonUI.BackButton.AddCallback(OnTapBack);

        yield break;
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    /// <summary>
    /// Restores the header and footer state that Init changed, then disposes the context.
    /// </summary>
    public IEnumerator Dispose()
    {
        CommonUI.Instance.Header.gameObject.SetActive(true);
        CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
        CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);
        CommonUI.Instance.PvpFooterCover.gameObject.SetActive(false);
        mContext.Dispose();

        yield break;
    }

    #endregion


    #region == Implement ==

    private void SetPartyInfoDisplay()
    {
        // Indexed by LeaderIndex with no range check. The slot may be null, in which case the
        // null-conditional leaves leaderSkill null and both skill labels blank.
        Card leader = members[mContext.Party.LeaderIndex];
        MstLeaderSkill leaderSkill = leader?.GetInfo().GetLeaderSkill();

        PartyInfo.PartyName.text = mContext.Party.Name;
        PartyInfo.LeaderSkillName.text = (leaderSkill == null) ?
                                            string.Empty : leaderSkill.mls_name;
        PartyInfo.LeaderSkillText.text = (leaderSkill == null) ?
                                            string.Empty : leaderSkill.mls_text;

        // Both branches set the color and the icon state, so a skill without the PvP value 2, or
        // no skill at all, always shows white text and no icon.
        if (leaderSkill != null && leaderSkill.GetPropernessInPvP() == 2)
        {
            PartyInfo.LeaderSkillText.color = PartyInfo.LeaderSkillNoFxColor;
            PartyInfo.LeaderSkillNoFxIcon.gameObject.SetActive(true);
        }
        else
        {
            PartyInfo.LeaderSkillText.color = Color.white;
            PartyInfo.LeaderSkillNoFxIcon.gameObject.SetActive(false);
        }

        // Empty slots are skipped. For example, attacks of 100, 200 and 300 with two empty slots
        // show 600.
        PartyInfo.TotalAttack.text = string.Format("{0}", members.Where(x => x != null).Sum(x => x.GetAttack()));
        PartyInfo.PartyRank.text = string.Format("{0}", mContext.Party.GetRank());
        PartyInfo.UnisonRank.text = string.Format("{0}", mContext.Party.GetUnisonRank());

        // Shown as used/limit, where the limit includes the grade bonus. For example, costs
        // 10+12+8 with LimitCost 40 and BonusCost 5 show "30/45".
        PartyInfo.TotalCost.text = string.Format("{0}/{1}",
                                                    members.Where(x => x != null).Sum(x => x.GetInfo().mci_teamcost),
                                                    mContext.LimitCost + mContext.BonusCost);
        // The grade bonus label stays empty when BonusCost is 0.
        PartyInfo.GradeBonus.text = (mContext.BonusCost != 0) ?
                                        string.Format("階級効果＋{0}", mContext.BonusCost) : string.Empty;
    }

    /// <summary>
    /// Each call adds new children to the grid without removing old ones, so it is called only
    /// once, from Init.
    /// </summary>
    private void SetMembersDisplay()
    {
        foreach (var p in members.Select((card, index) => new { card, index }))
        {
            var entry = NGUITools.AddChild(Members.Grid.gameObject, Members.MemberColumnPrefab.gameObject)
                                                    .GetComponent<PartyEditPvpSceneMemberColumn>();
            entry.name = string.Format("Column_{0:00}", p.index);
            entry.gameObject.SetActive(true);

            // Holds this column's slot for its callbacks. The first handler opens member selection
            // and the second opens card detail.
            var index = p.index;
            entry.Icon.SetEvents(_ => SelectMember(index),
                                 _ => OpenDetail(index));

            // Empty slots hide the leader mark, row markers and every stat label. For filled slots
            // the leader mark and the row markers are set again below.
            var isEmpty = (p.card == null);

            entry.LeaderMark.gameObject.SetActive(!isEmpty);
            entry.Front.gameObject.SetActive(!isEmpty);
            entry.Back.gameObject.SetActive(!isEmpty);
            entry.Cost.gameObject.SetActive(!isEmpty);
            entry.HP.gameObject.SetActive(!isEmpty);
            entry.Attack.gameObject.SetActive(!isEmpty);
            entry.Defense.gameObject.SetActive(!isEmpty);
            entry.Recover.gameObject.SetActive(!isEmpty);
            entry.Unison.gameObject.SetActive(!isEmpty);
            entry.Speed.gameObject.SetActive(!isEmpty);

            if (isEmpty)
            {
                entry.Icon.Init(null, null);
                // An empty slot shows a blank icon with the "button_set" overlay.
                entry.Icon.SetOverlay("button_set");
            }
            else
            {
                // Slots 0 to 2 are front row and slots from 3 on are back row. For example, index
                // 3 shows Back and hides Front.
                var isFront = (p.index < 3);
                entry.Front.gameObject.SetActive(isFront);
                entry.Back.gameObject.SetActive(!isFront);

                var masterCard = p.card.GetInfo();

                // The texture is looked up in the context's assets by the card's icon path. The
                // as-cast yields null when that asset is not a Texture.
                entry.Icon.Init(p.card, mContext.Get(masterCard.GetIconPath()) as Texture);
                // Narrows the mark that was activated above so that it appears only on the
                // leader's slot.
                entry.LeaderMark.gameObject.SetActive(p.index == mContext.Party.LeaderIndex);

                entry.Cost.text = string.Format("{0}", masterCard.mci_teamcost);
                entry.HP.text = string.Format("{0}", p.card.GetHitpoint()); ;
                entry.Attack.text = string.Format("{0}", p.card.GetAttack()); ;
                entry.Defense.text = string.Format("{0}", p.card.GetDefense()); ;
                entry.Recover.text = string.Format("{0}", p.card.GetRecover()); ;
                entry.Unison.text = string.Format("{0}", p.card.GetUnison()); ;
                entry.Speed.text = string.Format("{0}", p.card.GetSpeed()); ;
            }
        }

        // Lays out the columns once all of them have been added.
        Members.Grid.Reposition();
    }

    /// <summary>
    /// Leaving is allowed only when all slots are filled, and then it goes through the leader
    /// dialog. Otherwise the user can cancel or leave.
    /// </summary>
    private void OnTapBack()
    {
        SoundManager.Play(SoundID.SE_0003);

        TutorialController.Trigger("FixTeam");

        if (members.Any(x => x == null))
        {
            // 編成されていないキャラクターがある場合はエラー
            var obj = CommonUI.OpenDialog(Dialogs.Message.gameObject);
            var dlg = obj.GetComponent<MessageDialog>();
            dlg.ModalCover.gameObject.SetActive(true);
            dlg.SetMessage("部隊メンバー不足",
                           "部隊にセットされているメンバー数が５体未満です。\n" +
                            "「日本帝鬼軍・特務演習」に参加するには、キャラクター５体で編成された専用の部隊が必要となります。\n\n" +
                           "[FF0000]※「ＯＫ」を押すと、編集内容を保存せずにマイページへ戻ります。[-]");
            dlg.AddButton("キャンセル", dlg.Close, "red");
            // OK drops the edits: it goes to MypageScene without sending the party to the server.
            dlg.AddButton("OK", () =>
                                {
                                    TutorialController.Trigger("InterruptFixTeam");
                                    SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
                                }, "bule");

        }
        else
        {
            // リーダー選択ダイアログを開く
            OpenSelectLeaderDialog();
        }
    }

    private void OpenSelectLeaderDialog()
    {
        var obj = CommonUI.OpenDialog(Dialogs.SelectLeader.gameObject);
        var dialog = obj.GetComponent<SelectPartyLeaderDialog>();

        // Starts at the current leader and is changed by member taps in the dialog. It is written
        // to the party only on OK, so Cancel leaves LeaderIndex as it was.
        var selectedIndex = mContext.Party.LeaderIndex;


        EventDelegate.Set(
            dialog.Cancel.onClick,
            () =>
            {
                SoundManager.Play(SoundID.SE_0003);
                dialog.gameObject.SetActive(false);
            });

        EventDelegate.Set(
            dialog.OK.onClick,
            () =>
            {
                SoundManager.Play(SoundID.SE_0002);

                // リーダー情報更新
                mContext.Party.LeaderIndex = selectedIndex;
                // Sends the party, then sends the SlideshowLobby tutorial flag unless it is
                // already finished. Only after both succeed is the party copied locally and the
                // scene changed to the lobby. The dialog hides on completion or failure. If
                // FixLeaderAsync showed a known error, it completes with no value and the
                // Subscribe body never runs.
                FixLeaderAsync()
                    .SelectMany(a => TutorialController.IsFinished(TutorialFlag.SlideshowLobby) ? Observable.Return(a) : TutorialController.SendFinishFlag(TutorialFlag.SlideshowLobby))
                    .Finally(() => dialog.gameObject.SetActive(false))
                    .Subscribe(_ =>
                               {
                                    TutorialController.Trigger("FixLeader");

                                    // The local PvP party is updated only after the server has
                                    // accepted the new party.
                                    PlayerData.PvpParty.Name = mContext.Party.Name;
                                    PlayerData.PvpParty.LeaderIndex = mContext.Party.LeaderIndex;
                                    PlayerData.PvpParty.Leader = mContext.Party.Leader;
                                    PlayerData.PvpParty.Member1 = mContext.Party.Member1;
                                    PlayerData.PvpParty.Member2 = mContext.Party.Member2;
                                    PlayerData.PvpParty.Member3 = mContext.Party.Member3;
                                    PlayerData.PvpParty.Member4 = mContext.Party.Member4;
                
                                    SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), false);
                               },
                               SceneManager.ErrorHandler);
            });

        // Applies the same leader skill rule as SetPartyInfoDisplay. It calls GetInfo on the card
        // without a null check, which relies on OnTapBack refusing to open this dialog while any
        // slot is empty.
        Action<int> SetLeaderDisplay = index =>
                       {
                           var card = members[index];
                           var leaderSkill = card.GetInfo().GetLeaderSkill();

                           dialog.LeaderSkillName.text = leaderSkill == null ?
                                                           string.Empty : leaderSkill.mls_name;
                           dialog.LeaderSkillText.text = leaderSkill == null ?
                                                           string.Empty : leaderSkill.mls_text;

                           if (leaderSkill != null && leaderSkill.GetPropernessInPvP() == 2)
                           {
                               dialog.LeaderSkillText.color = dialog.LeaderSkillNoFxColor;
                               dialog.LeaderSkillNoFxIcon.gameObject.SetActive(true);
                           }
                           else
                           {
                               dialog.LeaderSkillText.color = Color.white;
                               dialog.LeaderSkillNoFxIcon.gameObject.SetActive(false);
                           }

                           // Moves the frame to the captured selectedIndex, not to the index
                           // argument, so the tap handler sets selectedIndex before calling this.
                           // The frame is offset (-1, -2.3) from that member's icon.
                           dialog.LeaderFrame.transform.localPosition = dialog.Members[selectedIndex].transform.localPosition +
                                                                        new Vector3(-1f, -2.3f);
                       };

        SetLeaderDisplay(selectedIndex);

        foreach (var p in members.Select((card, index) => new { card, index }))
        {
            var index = p.index;
            // dialog.Members is indexed by slot, so it needs at least as many entries as members.
            var entry = dialog.Members[p.index];

            entry.Init(p.card, mContext.Get(p.card.GetInfo().GetIconPath()) as Texture);
            // The first handler makes this slot the pending leader and redraws the skill and the
            // frame. No second handler is given.
            entry.SetEvents(_ =>
                            {
                                SoundManager.Play(SoundID.SE_0002);
                                selectedIndex = index;
                                SetLeaderDisplay(index);
                            },
                            null);
        }
    }

    private IObservable<Unit> FixLeaderAsync()
    {
        // Defer builds and calls the request on each subscription, so it reads the party as it is
        // at subscribe time, after OK has stored the new LeaderIndex.
        return Observable.Defer(() =>
                                {
                                    // The leader position is sent one-based. For example, a leader
                                    // in slot 2 sends 3.
                                    var request = new WebAPI.Gen.SetPvpPartyData(mContext.Party.Name,
                                                                                 mContext.Party.Leader,
                                                                                 mContext.Party.Member1,
                                                                                 mContext.Party.Member2,
                                                                                 mContext.Party.Member3,
                                                                                 mContext.Party.Member4,
                                                                                 3,
                                                                                 2,
                                                                                 4,
                                                                                 1,
                                                                                 5,
                                                                                 mContext.Party.LeaderIndex + 1);
                                    request.Call();

                                    // The loading indicator is disposed when the request sequence
                                    // ends, whether it succeeds or fails.
                                    var ind = CommonUI.ShowLoadingIndicator();
                                    return request.ToObservable().Finally(ind.Dispose);
                                })
                         .CatchIgnore((Exception ex) =>
                         {
                            // Non-API exceptions and unlisted codes are rethrown to the
                            // subscriber's error handler. Listed codes show a notice and end the
                            // sequence without a value.
                            var apiException = ex as WebAPIException;
                            if (apiException == null)
                            {
                                throw ex;
                            }

                            string title = string.Empty;
                            string text = string.Empty;
                            switch (apiException.ErrorCode)
                            {
                                case 100001: // 100001 : 現在、大会の開催期間外です。\nはじめて「日本帝鬼軍･特務演習」を遊ぶ場合は、大会開催期間中のエントリーが必要です。\n\n次回の開催をお楽しみに！
                                case 100002: // 100002 : 現在、大会の開催期間外です。\nはじめて「日本帝鬼軍･特務演習」を遊ぶ場合は、大会開催期間中のエントリーが必要です。\n\n次回の開催をお楽しみに！
                                    title = "お知らせ";
                                    text = "現在、大会の開催期間外です。\nはじめて「日本帝鬼軍・特務演習」を遊ぶ場合は、大会開催期間中のエントリーが必要です。\n\n次回の開催をお楽しみに！";
                                    break;
                                case 100027: // 100027 : 現在、一時的にプレイできない状態となっております。\n\n大変申し訳ございませんが、再開までしばらくお待ちください。\n\nOKボタンをタップすると、マイページに戻ります。
                                    title = "お知らせ";
                                    text = "現在、一時的にプレイできない状態となっております。\n\n大変申し訳ございませんが、再開までしばらくお待ちください。\n\nOKボタンをタップすると、マイページに戻ります。";
                                    break;
                                default:
                                    throw ex;
                            }
                             
                            // Opens the notice with a callback that changes to MypageScene.
                            var obj = CommonUI.OpenDialog(Dialogs.Message.gameObject,
                                                      () => SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false));
                            var dlg = obj.GetComponent<MessageDialog>();
                            dlg.ModalCover.gameObject.SetActive(true);
                            dlg.SetMessage(title, text);
                            dlg.AddButton("OK", dlg.Close, "bule");
                         })
                          .Select(_ => Unit.Default);
    }

    /// <summary>
    /// Emits the accepted name, or emits nothing when the cleaned name is empty or the server
    /// rejects it with a listed code. An unchanged name is returned at once without a request.
    /// </summary>
    private IObservable<string> ChangeNameAsync(string newName)
    {
        // For example, " Team\nAlpha " loses its newline, fits within 12 characters, and is
        // trimmed to "TeamAlpha".
        newName = ApplyNameRule(newName, 12);

        if (newName.Length == 0)
        {
            // 名前が入力されていない場合はイベントを抜ける
            // エラー表示を表示する
            var obj = CommonUI.OpenDialog(Dialogs.Message.gameObject);
            var dlg = obj.GetComponent<MessageDialog>();
            dlg.SetMessage(string.Empty, "部隊名が入力されていません。");
            dlg.AddButton("OK", dlg.Close, "bule");
            return Observable.Empty<string>();
        }

        // パーティ名が同じ場合はAPIを投げない
        if (mContext.Party.Name == newName)
        {
            return Observable.Return(newName);
        }


        return Observable.Defer<WebAPI.Gen.ResistPvpPartyName.ResistPvpPartyNameResponse>(() =>
                         {
                             // Unlike FixLeaderAsync, the indicator is shown before the request is
                             // built and called.
                             var ind = CommonUI.ShowLoadingIndicator();

                             var request = new WebAPI.Gen.ResistPvpPartyName(newName);
                             request.Call();
                             return request.ToObservable().Finally(ind.Dispose);
                         })
                         .CatchIgnore((Exception ex) =>
                         {
                            // Unlisted codes and non-API exceptions are rethrown. Listed codes
                            // show a message only, and the edit dialog stays open.
                            var apiException = ex as WebAPIException;
                            if (apiException == null)
                            {
                                throw ex;
                            }

                            string text = string.Empty;
                            switch (apiException.ErrorCode)
                            {
                                case 90101: // 90101 : 名前に不正な文字が含まれています。
                                    text = "不正な文字が含まれています。";
                                    break;
                                case 90102: // 90102 : 部隊名が入力されていません。
                                case 90103: // 90103 : 部隊名が入力されていません。
                                case 100007: // 100007 : 部隊名が正しく入力されていません。
                                    text = "部隊名が正しく入力されていません。";
                                    break;
                                case 90505: // 90505 : 12文字以内で入力してください。
                                    text = "12文字以内で入力してください。";
                                    break;
                                default:
                                    throw ex;
                            }

                            var obj = CommonUI.OpenDialog(Dialogs.Message.gameObject);
                            var dlg = obj.GetComponent<MessageDialog>();
                            dlg.SetMessage(string.Empty, text);
                            dlg.AddButton("OK", dlg.Close, "bule");

                         })
                          .Select(x => x.new_party_name);
    }

    /// <summary>
    /// Strips NGUI symbols and line breaks, then truncates before trimming, so leading spaces count
    /// toward the limit. For example, three spaces plus 12 letters keep only 9 letters.
    /// </summary>
    private string ApplyNameRule(string name, int limitLength)
    {
        name = NGUIText.StripSymbols(name);
        name = Regex.Replace(name, @"[\r\n]", string.Empty);
        name = name.Substring(0, Mathf.Min(name.Length, limitLength));
        name = name.Trim();
        return name;
    }

    #endregion


    #region == Callbacks ==

    /// <summary>
    /// The field starts with the current name. Set replaces the OK handler from any earlier
    /// opening, so handlers don't stack.
    /// </summary>
    private void OnTapEditName()
    {
        SoundManager.Play(SoundID.SE_0002);

        var obj = CommonUI.OpenDialog(Dialogs.EditName.gameObject);
        var dlg = obj.GetComponent<EditPartyNameDialog>();

        dlg.InputField.value = mContext.Party.Name;

        EventDelegate.Set(dlg.OK.onClick, () =>
        {
            SoundManager.Play(SoundID.SE_0002);

            // パーティー名更新
            ChangeNameAsync(dlg.InputField.value)
                .Subscribe(result =>
                           {
                                // The dialog closes only when a name is emitted, so an empty or
                                // rejected name leaves it open for another try.
                                mContext.Party.Name = result;
                                PartyInfo.PartyName.text = result;
                                dlg.gameObject.SetActive(false);
                           }, 
                           SceneManager.ErrorHandler);
        });
    }

    /// <summary>
    /// Button index 0 is Best and the entries of Attrs follow at 1, 2 and so on. That index is
    /// passed to AutoSelect as the attribute.
    /// </summary>
    private void OnTapAutoSelect()
    {
        SoundManager.Play(SoundID.SE_0002);

        var obj = CommonUI.OpenDialog(Dialogs.AutoSelect.gameObject);
        var dialog = obj.GetComponent<AutoSelectPartyDialog>();

        foreach (var p in Enumerable.Concat(new UIButton[] { dialog.Best }, dialog.Attrs).Select((button, index) => new { button, index }))
        {
            var index = p.index;
            EventDelegate.Set(
                p.button.onClick,
                () =>
                {
                    SoundManager.Play(SoundID.SE_0002);
                    dialog.gameObject.SetActive(false);
                    AutoSelect(index);
                });
        }

        EventDelegate.Set(
            dialog.Cancel.onClick,
            () =>
            {
                SoundManager.Play(SoundID.SE_0003);
                dialog.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// The solver's result is read as five slots, with slot 0 as Leader, and an empty slot is
    /// stored as id 0. The scene then reloads with a context built from the current one, so the
    /// grid and summary are rebuilt from the new party.
    /// </summary>
    private void AutoSelect(int attribute)
    {
        var newMembers = PartyEditoAutoSelectSolver.Solve(attribute,
                                                            mContext.LimitCost + mContext.BonusCost);
        mContext.Party.Leader = newMembers[0] == null ? 0 : newMembers[0].Id;
        mContext.Party.Member1 = newMembers[1] == null ? 0 : newMembers[1].Id;
        mContext.Party.Member2 = newMembers[2] == null ? 0 : newMembers[2].Id;
        mContext.Party.Member3 = newMembers[3] == null ? 0 : newMembers[3].Id;
        mContext.Party.Member4 = newMembers[4] == null ? 0 : newMembers[4].Id;

        var context = new PartyEditPvpSceneContext(mContext,
                                                    mContext.Party,
                                                    mContext.LimitCost,
                                                    mContext.BonusCost);
        SceneManager.ChangeScene<PartyEditPvpSceneContext>("PartyEditPvpScene", context, false);
    }

    private void OnTapSelectTogether()
    {
        SoundManager.Play(SoundID.SE_0002);

        TutorialController.Trigger("SelectBand");

        // Passes the same party object and cost limits, so changes made there show up here.
        var context = new PartyBandSelectPvpSceneContext(mContext);
        context.LimitCost = mContext.LimitCost;
        context.BonusCost = mContext.BonusCost;
        context.Party = mContext.Party;
        SceneManager.ChangeScene<PartyBandSelectPvpSceneContext>("PartyBandSelectPvpScene", context, false);
    }

    private void SelectMember(int index)
    {
        SoundManager.Play(SoundID.SE_0006);

        // Besides the party and cost limits, the member selection scene gets the tapped slot
        // index.
        var context = new PartyMemberSelectPvpSceneContext(mContext);
        context.LimitCost = mContext.LimitCost;
        context.BonusCost = mContext.BonusCost;
        context.index = index;
        context.Party = mContext.Party;
        SceneManager.ChangeScene<PartyMemberSelectPvpSceneContext>("PartyMemberSelectPvpScene", context, false);
    }

    private void OpenDetail(int index)
    {
        // An empty slot has no card to show, so the tap is ignored and makes no sound.
        if (members[index] == null)
        {
            return;
        }

        SoundManager.Play(SoundID.SE_0006);
        CharacterDetailScene.OpenOnPVP(members[index]);
    }

    #endregion
}
