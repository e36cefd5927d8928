/*
 * Holds one defense-type quest area built from the area-list API response, adding enemy type,
 * difficulty, status, two time windows and a release cost to the shared area fields.
 * FromAPIResponse maps the response onto a new instance. The getters then cast the stored integers
 * to enums or check a given time against a window, and each window is inclusive at both ends.
 */
using System;
using static WebAPI.Gen.GetUserAreaList;


namespace Quest
{
    public class DefenseAreaData : AbstractAreaData
    {
        public int EnemyType;
        public int Difficulty;
        public int Status;
        public DateTime DefenseOpenTime;
        public DateTime DefenseCloseTime;
        public DateTime RecoverOpenTime;
        public DateTime RecoverCloseTime;
        public int      ReleaseCost;

        public DefenseAreaData()
        {
        }

        /// <summary>
        /// Casts the raw integer with no range check, so an unknown value becomes an unnamed enum
        /// value instead of failing.
        /// </summary>
        public DefenseEnemyType GetEnemyType()
        {
            return (DefenseEnemyType)EnemyType;
        }

        public DefenseStatus GetStatus()
        {
            return (DefenseStatus)Status;
        }

        /// <summary>
        /// A time equal to DefenseOpenTime or DefenseCloseTime counts as inside.
        /// </summary>
        public bool IsInDefense(DateTime time)
        {
            return DefenseOpenTime <= time && time <= DefenseCloseTime;
        }

        public bool IsInRecover(DateTime time)
        {
            return RecoverOpenTime <= time && time <= RecoverCloseTime;
        }

        public static DefenseAreaData FromAPIResponse(int areaID, GetUserAreaListResponse.DefenseArea data)
        {
            // CampaignInfo is always created here, so stamina cost code can read its fields
            // without a null check even when the response has no campaign.
            var result = new DefenseAreaData
            {
                Category           = AreaCategory.Defense,
                AreaID             = areaID,
                AreaName           = data.name,
                Rank               = data.recommend_rank,
                BackgroundImage    = data.background_img,
                CampaignInfo       = new CampaignInfo(),
                NewFlag            = data.new_flg,
                QuestCount         = data.quest_count,
                ClearedQuestCount  = data.cleared_quest_count,
                EnemyType          = data.enemy_type,
                Difficulty         = data.difficulity,
                Status             = data.status,
                DefenseOpenTime    = data.defense_start_date,
                DefenseCloseTime   = data.defense_end_date,
                RecoverOpenTime    = data.recover_start_date,
                RecoverCloseTime   = data.recover_end_date,
                ReleaseCost        = data.release_cost
            };
            
            // With no campaign block, CampaignInfo keeps its default values.
            if (data.campaign_info != null) {
                result.CampaignInfo.ID = data.campaign_info.campaign_id;
                result.CampaignInfo.Value = data.campaign_info.campaign_value;
            }
            
            // The chapter fields stay at their defaults when there is no map area block.
            if (data.map_area_info != null) {
                result.ChapterID   = data.map_area_info.area_id;
                result.ChapterNo   = data.map_area_info.chapter;
                result.ChapterName = data.map_area_info.prefecture_name;
            }
            
            return result;
        }
    }
}
