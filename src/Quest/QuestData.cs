/*
 * Models the quests of one area as read from the quest-list API response. Each QuestData keeps its
 * parsed fields and a link back to the QuestListData that owns it. It also carries a list of
 * FieldEffect entries, and each entry has up to two FieldEffectCondition values. The static
 * FromAPIResponse methods build these objects top down, with QuestData calling FieldEffect's.
 * Stamina cost reads the campaign value through the back link, so QuestListData and its AreaData
 * must be set before GetCostStamina is called.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using static WebAPI.Gen.GetUserQuestList;
using GetUserQuestListResponse = WebAPI.Gen.GetUserQuestList.GetUserQuestListResponse;

namespace Quest
{
    public class QuestData
    {
        public QuestListData      QuestListData;
        public int                QuestID;
        public string             QuestName;
        public int                Difficulty;
        public int                Attributes;
        public int                CondID;
        public int                CondParam;
        public int                Stamina;
        public int                EnemyCount;
        public int                BestValue;
        public int                ClearCount;
        public int                NewFlag;
        public List<FieldEffect>  FieldEffects;

        public QuestData()
        {
        }

        public QuestAttributes GetAttributes()
        {
            return (QuestAttributes) Attributes;
        }

        /// <summary>
        /// True only when the flag is exactly 1, so any other value reads as not new.
        /// </summary>
        public bool IsNew
        {
            get {
                return NewFlag == 1;
            }
        }

        /// <summary>
        /// A campaign value of 0 means no campaign, and the base stamina is used. Any other value
        /// acts as a percentage and the result is rounded up. For example, Stamina 15 with value 50
        /// gives 750, then 7.5 after the division by 100, which rounds up to 8.
        /// </summary>
        public int GetCostStamina()
        {
            if (QuestListData.AreaData.CampaignInfo.Value == 0) {
                return Stamina;
            } else {
                return Mathf.CeilToInt(Stamina * QuestListData.AreaData.CampaignInfo.Value / 100f);
            }
        }

        public static QuestData FromAPIResponse(QuestListData QuestListData, GetUserQuestListResponse.QuestList data)
        {
            // FieldEffects starts as an empty list, so callers can check Count without a null
            // test.
            var result = new QuestData
            {
                QuestListData          = QuestListData,
                QuestID                = data.quest_id,
                QuestName              = data.quest_name,
                Difficulty             = data.difficulity,
                Attributes             = data.attribute,
                CondID                 = data.cond_id,
                CondParam              = data.cond_param,
                Stamina                = data.consume_stamina,
                EnemyCount             = data.arrival_enemy_count,
                BestValue              = data.best_value,
                ClearCount             = data.clear_count,
                NewFlag                = data.new_flg,
                FieldEffects           = new List<FieldEffect>(),
            };
            
            // A missing level or an empty list leaves FieldEffects empty. Entries whose Value is
            // null are skipped, and the rest keep the source collection's order.
            if (data.field_effect != null && data.field_effect.effect_list != null && data.field_effect.effect_list.Count > 0) {
                result.FieldEffects.AddRange(data.field_effect.effect_list.Where(x => x.Value != null).Select(x => FieldEffect.FromAPIResponse(x.Value)));
            }
            
            return result;
        }
    }

    public class FieldEffect
    {
        public string Text;
        public int EffectID;
        public int EffectValue;
        public List<FieldEffectCondition> Conditions;

        public FieldEffect()
        {
        }

        public static FieldEffect FromAPIResponse(GetUserQuestListResponse.EffectList data)
        {
            var result = new FieldEffect
            {
                Text = data.text,
                EffectID = data.effect,
                EffectValue = data.effect_param,
                Conditions = new List<FieldEffectCondition>(),
            };

            // A condition ID of 0 marks an unused slot, so Conditions holds zero, one or two
            // entries, cond1 before cond2.
            if (data.cond1 != 0) {
                result.Conditions.Add(new FieldEffectCondition
                {
                    CondID = data.cond1,
                    CondParam = data.cond1_param,
                });
            }

            if (data.cond2 != 0) {
                result.Conditions.Add(new FieldEffectCondition
                {
                    CondID = data.cond2,
                    CondParam = data.cond2_param,
                });
            }

            return result;
        }

        public string Description
        {
            get {
                // Joins one label per condition with a full-width space. The element labels carry
                // NGUI color tags. An unlisted condition ID yields an empty string that is still
                // joined, so a known condition next to an unknown one gives its label plus a lone
                // separator.
                return string.Join(
                    "　",
                    Conditions
                    .Select(cond =>
                            {
                                switch (cond.CondID)
                                {
                                case 5:
                                    return "全キャラクター";
                                case 6:
                                    return "人間";
                                case 7:
                                    return "吸血鬼";
                                case 11:
                                    return "[fa2b30]火属性[-]";
                                case 12:
                                    return "[02afff]水属性[-]";
                                case 13:
                                    return "[14c83a]木属性[-]";
                                case 14:
                                    return "[f9f921]光属性[-]";
                                case 15:
                                    return "[c34ff9]闇属性[-]";
                                default:
                                    return string.Empty;
                                }
                            })
                    .ToArray());
            }
        }

        public FieldEffectType EffectType
        {
            get {
                // Odd IDs 1 to 11 are UP, even IDs 2 to 12 are DOWN, and 13 and 14 are Ex. Any
                // other ID, including 0, falls back to UP.
                switch (EffectID) {
                case 1: case 3: case 5: case 7: case 9: case 11:
                    return FieldEffectType.UP;
                case 2: case 4: case 6: case 8: case 10: case 12:
                    return FieldEffectType.DOWN;
                case 13: case 14:
                    return FieldEffectType.Ex;
                default:
                    return FieldEffectType.UP;
                }
            }
        }
    }

    /// <summary>
    /// One pair copied from the cond1 or cond2 fields of an effect entry.
    /// </summary>
    public class FieldEffectCondition
    {
        public int CondID;
        public int CondParam;
    }
}
