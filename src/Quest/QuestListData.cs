/*
 * Splits an area's quest-list response into one QuestListData per difficulty. Each holds that
 * difficulty's quests as QuestData objects that point back to it.
 */
using System.Collections.Generic;
using static WebAPI.Gen.GetUserQuestList;

using UniLinq;



namespace Quest
{
    public class QuestListData
    {
        public AbstractAreaData AreaData;
        public int              Difficulty;
        public int              Rate;
        public string           Rank;
        public List<QuestData>  QuestList;

        public QuestListData()
        {
        }

        /// <summary>
        /// Returns a dictionary keyed by difficulty. Difficulty 0 takes rate 0 and the area's own
        /// rank. Any other difficulty looks up area_rate and recommend_rank with the difficulty as
        /// a string key, such as "2".
        /// </summary>
        public static Dictionary<int, QuestListData> FromAPIResponse(
            AbstractAreaData AreaData, GetUserQuestListResponse.UserQuestList data)
        {
            return data.quest_list
                .GroupBy(x => x.difficulity)
                .ToDictionary(xs => xs.Key, xs => {
                    var result = new QuestListData {
                        AreaData   = AreaData,
                        Difficulty = xs.Key,
                        Rate = xs.Key != 0
                            ? data.area_rate[xs.Key.ToString()]
                            : 0,
                        Rank = xs.Key != 0
                            ? data.recommend_rank[xs.Key.ToString()]
                            : AreaData.Rank
                    };
                    
                    // Assigned after result exists, because each QuestData stores result as its
                    // owner. The list is sorted by QuestID, highest first.
                    result.QuestList = xs
                        .Select(x => QuestData.FromAPIResponse(result, x))
                        .OrderByDescending(x => x.QuestID)
                        .ToList();

                    return result;
                });
        }
    }
}
