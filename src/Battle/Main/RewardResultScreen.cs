/*
 * Shows the end-of-battle rewards: the gold gained, dropped cards and items laid out in a grid,
 * and grade points toward the next grade. Open takes the end-battle response from the battle scene
 * context and compares it with the pre-battle player snapshot. It builds the icons and fills the
 * labels, then starts GoldAnimations and, once that finishes, ClassAnimations. mIsClicked, set by
 * the OK button, is shared by both coroutines: it cuts a counting phase short, each phase clears
 * it afterwards, and a final click disposes the subscriptions and sets IsDone. A long press on a
 * card icon opens that card's details through mCards.
 */
namespace Battle.Main
{
    using Data;
    using Data.Gen;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using UniLinq;
    using UniRx;
    using UnityEngine;
    using WebAPI;

    public class RewardResultScreen : PauseScreen
    {
        [SerializeField]
        public UILabel GainGoldLabel;

        [SerializeField]
        public UILabel TotalGoldLabel;

        [SerializeField]
        public UILabel GainClassExpLabel;

        [SerializeField]
        public UILabel ToNextClassExpLabel;

        [SerializeField]
        public GameObject RewardCardListContainer;

        [SerializeField]
        public GameObject CardIconPrefab;

        [SerializeField]
        public Animation FxLevelUp;

        [SerializeField]
        public UILabel GradeNameLabel;

        [SerializeField]
        public UISprite GradeIconSprite;

        [SerializeField]
        public UILabel NotGetGradePointLabel;

        [SerializeField]
        public Animator GoldEffectAnimator;

        [SerializeField]
        public GameObject ItemIconPrefab;

        [SerializeField]
        public GameObject NoDropItemLabel;

        [SerializeField]
        public GameObject SpriteIconPrefab;

        protected WebAPI.Gen.EndBattle.EndBattleResponse mResult;

        protected BattleMainScene.TmpPlayerData mPrevPlayerData;

        protected UIGrid mUIGrid;

        protected bool mIsClicked;

        /// <summary>
        /// Drop cards in the same order as the card icons, whose names Icon_0, Icon_1 and so on
        /// carry the index that OnClickLong uses.
        /// </summary>
        protected List<Data.Player.Card> mCards = new List<Data.Player.Card>();

        /// <summary>
        /// Like the three setters below, this writes only when the label is assigned in the
        /// inspector, so a missing label is skipped instead of throwing.
        /// </summary>
        protected string GainGoldText
        {
            set
            {
                if (null != GainGoldLabel)
                {
                    GainGoldLabel.text = value;
                }
            }
        }

        protected string TotalGoldText
        {
            set
            {
                if (null != TotalGoldLabel)
                {
                    TotalGoldLabel.text = value;
                }
            }
        }

        protected string GainClassExpText
        {
            set
            {
                if (null != GainClassExpLabel)
                {
                    GainClassExpLabel.text = value;
                }
            }
        }

        protected string ToNextClassExpText
        {
            set
            {
                if (null != ToNextClassExpLabel)
                {
                    ToNextClassExpLabel.text = value;
                }
            }
        }

        protected List<CharacterCardIcon> mPanelList = new List<CharacterCardIcon>();

        protected CompositeDisposable mEventResources = new CompositeDisposable();

        protected override void Awake()
        {
            base.Awake();

            if (null != CardIconPrefab)
            {
                // The template is hidden so only the activated clones show.
                CardIconPrefab.SetActive(false);
            }
            mUIGrid = RewardCardListContainer.GetComponent<UIGrid>();
            if (null != NoDropItemLabel)
            {
                NoDropItemLabel.SetActive(false);
            }
        }

        public void Open(
            BattleMainScene.TmpPlayerData prevPlayerData,
            Dictionary<int, Texture2D> cardIconTextures,
            Dictionary<int, Texture2D> itemIconTextures)
        {
            base.Open();
            this.mPrevPlayerData = prevPlayerData;
            mResult = BattleMainScene.Instance.Context.EndBattleResult;

            // FromCoroutine is lazy: neither coroutine starts until the chained subscription at
            // the end of Open.
            var goldAnimations = Observable.FromCoroutine(GoldAnimations);
            var classAnimations = Observable.FromCoroutine(ClassAnimations);

            var status = prevPlayerData.Status;


            // The gain is current gold minus the pre-battle snapshot; the total starts at the old
            // value and GoldAnimations counts it up.
            GainGoldText = string.Format("+{0}", PlayerData.Status.Gold - status.Gold);
            TotalGoldText = status.Gold.ToString();

            mPanelList.Clear();
            {
                var formatResult = mResult.result_drop_card_list;
                foreach (var i in formatResult.Select((value, index) => new { index, value }))
                {
                    var idx = i.index;
                    // マスタから作成
                    var card = PlayerData.Card[i.value.Value.card_id];
                    mCards.Add(card);
                    var cardMaster = card.GetInfo();

                    // アイコンを作成
                    var obj = NGUITools.AddChild(RewardCardListContainer, CardIconPrefab);
                    var icon = obj.GetComponent<CharacterCardIcon>();
                    var longPress = obj.GetComponent<UILongPress>();
                    // NGUI binds OnClickLong by name; its single GameObject parameter is set to
                    // this icon, so the handler can read the icon's name.
                    var onLongPress = new EventDelegate(this, "OnClickLong");
                    longPress.onLongPress.Add(onLongPress);
                    var parameter = onLongPress.parameters[0];
                    parameter.obj = obj;

                    NGUITools.SetChildLayer(obj.transform, LayerMask.NameToLayer("BattlePopup"));
                    
                    var typeFrame = icon.gameObject.FindChildRecursively("TypeFrame");
                    var typeFrameSprite = typeFrame.GetComponent<UISprite>();
                    // Same TypeFrame depth of 212 that PartyMemberPanel.SetDepth uses.
                    typeFrameSprite.depth = 207 + 5;

                    var tmp = i.value;

                    if (tmp.Value.new_flag != 0)
                    {
                        obj.transform.FindChild("NewIcon").gameObject.SetActive(true);
                    }

                    // アイコンを適用
                    icon.SetCard(cardMaster, cardIconTextures[i.value.Value.card_id]);
                    mPanelList.Add(icon);

                    // オブジェクト名を付けて表示
                    obj.name = string.Format("Icon_{0}", idx);
                    obj.SetActive(true);
                }

                //カード取得演出終わり
            }
            {
                var formatResult = mResult.result_drop_card_list;

                // 報酬アイテムを作成
                var items = mResult.result_drop_item_list;
                foreach (var i in items.Select((value, index) => new { index, value }))
                {
                    // Categories 1, 2, 5 and 6 show a fixed atlas sprite with a count, 3 adds
                    // nothing, and 4 builds a texture icon from itemIconTextures; other values are
                    // ignored.
                    switch (i.value.Value.drop_item_category)
                    {
                        case 1:
                            ViewSprite(i.value.Value.drop_item_id, "item_icon_501000", i.value.Value.drop_item_count);
                            break;
                        case 2:
                            ViewSprite(i.value.Value.drop_item_id, "item_icon_501005", i.value.Value.drop_item_count);
                            break;
                        case 3:
                            break;
                        case 4:
                            {
                                var obj = NGUITools.AddChild(RewardCardListContainer, ItemIconPrefab);
                                obj.name = string.Format("Icon_{0}", i.value.Value.drop_item_id);
                                obj.SetActive(true);

                                NGUITools.SetChildLayer(obj.transform, LayerMask.NameToLayer("BattlePopup"));

                                // アイコンを適用
                                var itemSprite = obj.GetComponent<UITexture>();
                                itemSprite.depth = 207;
                                itemSprite.mainTexture = itemIconTextures[i.value.Value.drop_item_id];

                                // ドロップ数を表示する
                                var nagumLabel = SpriteIconPrefab.transform.Find("NumLabel").gameObject;
                                // Copies the NumLabel child of SpriteIconPrefab into the texture
                                // icon at the same local position.
                                var clone = NGUITools.AddChild(obj, nagumLabel);
                                clone.transform.localPosition = nagumLabel.transform.localPosition;
                                var numLabel = clone.GetComponent<UILabel>();
                                numLabel.text = i.value.Value.drop_item_count.ToString();

                                // 特攻キャラがいる場合報酬含めて表記を変更
                                var leaderCard = PlayerData.Card[BattleMainScene.Instance.Context.SaveInfos.MemberId[0]];
                                var charaCards = BattleMainScene.Instance.Context.SaveInfos.MemberId
                                    .Where((x) => PlayerData.Card.ContainsKey(x))
                                    .Select((x) => PlayerData.Card[x]);
                                if (charaCards.Any(card =>
                                {
                                    return CardSpecialForce.Get(card.CardId)
                                        .Where(x => x.itemID == i.value.Value.drop_item_id)
                                        .Any(x => x.forceType == 2 || ((object)card == (object)leaderCard && x.forceType == 1));
                                }))
                                {
                                    numLabel.color = Color.yellow;
                                }
                            }
                            break;
                        case 5:
                            ViewSprite(i.value.Value.drop_item_id, "item_icon_501004", i.value.Value.drop_item_count);
                            break;
                        case 6:
                            ViewSprite(i.value.Value.drop_item_id, "item_icon_501003", i.value.Value.drop_item_count);
                            break;
                    }
                }
                // Lays out all card and item icons once they have been added.
                RewardCardListContainer.GetComponent<UIGrid>().Reposition();

                // アイテムもカードも何も無ければアイテムはありませんの表示する
                if (0 == items.Count && 0 == formatResult.Count && null != NoDropItemLabel)
                {
                    NoDropItemLabel.SetActive(true);
                }
            }

            // ここから階級関連の記載
            {
                var playerResult = mResult.result_player_info;

                var playerLimitGradeId = 0;
                // The grade cap is stored as a numeric string in the settings master.
                playerLimitGradeId = int.Parse(MasterData.Get<MstSettingParams>("PLAYER_LIMIT_GRADE_ID").sp_value);

                // Three cases: no points earned, already at the cap grade, or the earned points
                // plus the distance left.
                if (playerResult.grade_point <= 0)
                {
                    NotGetGradePointLabel.gameObject.SetActive(true);
                    NotGetGradePointLabel.text = "獲得できる階級ポイントはありません。";
                    GainClassExpLabel.enabled = false;
                    ToNextClassExpLabel.enabled = false;
                }
                else if (status.Grade == playerLimitGradeId)
                {
                    NotGetGradePointLabel.gameObject.SetActive(true);
                    NotGetGradePointLabel.text = "階級上限に達しました。\n上限開放をお待ちください。";
                    GainClassExpLabel.enabled = false;
                    ToNextClassExpLabel.enabled = false;
                }
                else
                {
                    GainClassExpText = string.Format("階級ポイントを[ffff00]{0}P[-]獲得しました。", playerResult.grade_point);
                    // The remaining points reduce to the next threshold minus the pre-battle
                    // GradePoint: thresholds 1000 and 1500 with 1200 points give 500 - 200 = 300.
                    int next = status.Grade + 1;
                    int nextNeedPoint = (int)MasterData.Get<MstGrade>(next.ToString()).mgr_point;
                    int now = status.Grade;
                    int nowNeedPoint = (int)MasterData.Get<MstGrade>(now.ToString()).mgr_point;

                    ToNextClassExpText = string.Format(
                        "次の階級まで[ffff00]{0}P[-]です。",
                        nextNeedPoint - nowNeedPoint - (status.GradePoint - nowNeedPoint));
                }
                // The badge starts at the pre-battle grade, and ClassAnimations advances it; the
                // sprite index is the grade ID minus 401000, zero-padded to two digits, e.g.
                // 401003 gives rank_icon_03.
                var gradeMst = MasterData.Get<MstGrade>(prevPlayerData.Status.Grade.ToString());
                var gradeName = gradeMst.mgr_name;
                var gradeId = (int)gradeMst.mgr_id;
                GradeNameLabel.text = gradeName;
                GradeIconSprite.spriteName = string.Format("rank_icon_{0:00}", gradeId - 401000);

                // SelectMany runs ClassAnimations only after GoldAnimations completes;
                // mEventResources owns the subscription.
                goldAnimations
                .SelectMany(_ => classAnimations)
                .Subscribe()
                .AddTo(mEventResources);
            }
        }

        /// <summary>
        /// Adds a sprite icon to the reward grid; the count label is written only when labelNum is
        /// above 1, so a single drop keeps the prefab's own label text.
        /// </summary>
        public void ViewSprite(int id, string spriteName, int labelNum = 0)
        {
            var obj = NGUITools.AddChild(RewardCardListContainer, SpriteIconPrefab);
            obj.name = string.Format("Icon_{0}", id);
            obj.SetActive(true);

            NGUITools.SetChildLayer(obj.transform, LayerMask.NameToLayer("BattlePopup"));
            var sprite = obj.GetComponent<UISprite>();
            sprite.depth = 207;
            sprite.spriteName = spriteName;
            // Resizes the sprite to its atlas size after the name changes.
            sprite.MakePixelPerfect();

            if (1 < labelNum)
            {
                var numLabel = obj.transform.FindChild("NumLabel").gameObject.GetComponent<UILabel>();
                numLabel.text = labelNum.ToString();
            }
        }

        public void OnClickOkButton()
        {
            // Both coroutines read this shared flag, either to skip counting or to confirm and
            // close.
            mIsClicked = true;
        }

        public void OnClickLong(GameObject go)
        {
            // 代入したオブジェクトの名前からカードのIDを取得する
            var d = new Regex("[^0-9]");
            // Strips every non-digit from the name, so Icon_3 becomes 3; only card icons are wired
            // to this handler.
            var id = int.Parse(d.Replace(go.name, string.Empty));
            // 取得したカード情報を詳細へ渡す
            CharacterDetailScene.Open(mCards[id]
            , null);
            SoundManager.Play(SoundID.SE_0004, false, 2);
        }

        protected IEnumerator GoldAnimations()
        {
            Data.Player.Status preStatus = mPrevPlayerData.Status;
            Data.Player.Status curStatus = PlayerData.Status;
            var gainGold = curStatus.Gold - preStatus.Gold;
            var subGainGold = gainGold;
            // With no gold gained the whole phase is skipped, including both one-second pauses.
            if (0 >= subGainGold)
            {
                yield break;
            }
            yield return new WaitForSeconds(1);
            var gold = preStatus.Gold;
            var addedGold = gainGold;
            // Each frame's step is the gain times the first frame's deltaTime, giving about one
            // second of counting: 600 gold at 1/60 s gives 10 per frame, and the step is at least
            // 1.
            var addValue = (int)System.Math.Round(gainGold * UnityEngine.Time.deltaTime);
            if (0 >= addValue)
            {
                addValue = 1;
            }
            GoldEffectAnimator.gameObject.SetActive(true);
            GoldEffectAnimator.SetTrigger("GoldEffect");
            // The loop stops once the remainder is below one step; the lines after it write the
            // exact final values.
            while (subGainGold >= addValue)
            {
                if (mIsClicked)
                {
                    break;
                }
                subGainGold -= addValue;
                gold += addValue;
                addedGold -= addValue;
                SoundManager.Play(SoundID.SE_0055, true, 2);
                GainGoldText = string.Format("+{0}", addedGold);
                TotalGoldText = gold.ToString();
                yield return null;
            }
            GainGoldText = string.Format("+{0}", 0);
            TotalGoldText = curStatus.Gold.ToString();
            {
                // Holds the final numbers for one second unless a click ends the wait.
                float timer = UnityEngine.Time.time;
                while (UnityEngine.Time.time - timer < 1f)
                {
                    if (mIsClicked)
                    {
                        break;
                    }
                    yield return null;
                }
            }
            // Clears the click so one that skipped the gold phase does not also end the grade
            // phase.
            mIsClicked = false;
        }

        protected IEnumerator ClassAnimations()
        {
            Data.Player.Status preStatus = mPrevPlayerData.Status;
            // Counts one grade point per frame, with nextGrade as the points still needed for the
            // next grade, computed the same way as in Open.
            var gainGrade = mResult.result_player_info.grade_point;
            var gradeId = int.Parse(MasterData.Get<MstGrade>(preStatus.Grade.ToString()).Id);
            var limitGradeId = int.Parse(MasterData.Get<MstSettingParams>("PLAYER_LIMIT_GRADE_ID").sp_value);



            // If the player is already at the cap, no counting happens and the screen goes
            // straight to waiting for a click.
            if (limitGradeId != gradeId)
            {
                var nextNeedPoint = (int)MasterData.Get<MstGrade>((gradeId + 1).ToString()).mgr_point;
                var nowNeedPoint = (int)MasterData.Get<MstGrade>((gradeId + 0).ToString()).mgr_point;
                var nextGrade = nextNeedPoint - nowNeedPoint - (preStatus.GradePoint - nowNeedPoint);

                while (0 < gainGrade)
                {
                    gainGrade--;
                    nextGrade--;
                    if (nextGrade <= 0)
                    {
                        gradeId++;
                        // The voice plays only when the animated grade reaches the player's
                        // post-battle grade.
                        if (gradeId == PlayerData.Status.Grade)
                        {
                            SoundManager.Play(SystemVoiceID.v_005_003_004, false, 2);
                        }
                        FxLevelUp.Play();
                        SoundManager.Play(SoundID.SE_0054, false, 2);
                        GradeNameLabel.text = MasterData.Get<MstGrade>(gradeId.ToString()).mgr_name;
                        GradeIconSprite.spriteName = string.Format("rank_icon_{0:00}",
                            gradeId - 401000);

                        if (gradeId != limitGradeId)
                        {
                            nextNeedPoint = (int)MasterData.Get<MstGrade>((gradeId + 1).ToString()).mgr_point;
                            nowNeedPoint = (int)MasterData.Get<MstGrade>((gradeId + 0).ToString()).mgr_point;

                            // After a grade-up the distance restarts at the new grade's full span,
                            // e.g. with 300 needed and 500 earned, the grade rises after 300
                            // steps, a span of 800 loads, and 200 more steps leave 600.
                            nextGrade = nextNeedPoint - nowNeedPoint;
                        }
                        else
                        {
                            // On reaching the cap mid-count, both labels go to zero, a one-second
                            // pause follows, then the cap message shows and any remaining points
                            // are dropped.
                            GainClassExpLabel.text = string.Format("階級ポイントを[ffff00]{0}P[-]獲得しました。", 0);
                            ToNextClassExpLabel.text = string.Format("次の階級まで[ffff00]{0}P[-]です。", 0);
                            yield return new WaitForSeconds(1);
                            NotGetGradePointLabel.gameObject.SetActive(true);
                            NotGetGradePointLabel.text = "階級上限に達しました。\n上限開放をお待ちください。";
                            GainClassExpLabel.enabled = false;
                            ToNextClassExpLabel.enabled = false;
                            break;

                        }
                    }

                    GainClassExpLabel.text = string.Format("階級ポイントを[ffff00]{0}P[-]獲得しました。", gainGrade);
                    ToNextClassExpText = string.Format(
                        "次の階級まで[ffff00]{0}P[-]です。",
                        nextGrade);

                    // After a click the frame yield is skipped, so the rest of the points are
                    // counted within the same frame.
                    if (!mIsClicked)
                    {
                        SoundManager.Play(SoundID.SE_0053, true, 2);
                        yield return null;
                    }

                }
            }
            // Any click made during counting is cleared; the loop below then waits for a fresh
            // click before the screen is done.
            mIsClicked = false;

            while (true)
            {
                if (mIsClicked)
                {
                    break;
                }

                yield return null;
            }

            // Disposes the chained gold and grade subscription, then reports completion through
            // IsDone.
            mEventResources.Dispose();

            IsDone = true;
        }
    }
}
