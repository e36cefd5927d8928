/*
 * Area records for the quest screens, built from the server's area list. AbstractAreaData holds
 * the fields every area kind shares. AreaData adds a world ID, open and display time windows, an
 * area type and a clear flag. FromAPIResponse is the only builder shown: it copies one response
 * node into a new AreaData and fills the campaign and chapter fields only when the node carries
 * those sub-objects.
 */
using System;
using System.IO;
using Data;
using MiniJSON;
using WebAPI;

namespace Quest
{
	public abstract class AbstractAreaData
	{
		public AreaCategory Category;
		
		public int AreaID;
		
		public string AreaName;
		
		public string Rank;
		
		public string BackgroundImage;
		
		public CampaignInfo CampaignInfo;
		
		public int ChapterID;
		public int ChapterNo;
		public string ChapterName;	// 都道府県名
		
		public int NewFlag;
		
		public int QuestCount;
		
		public int ClearedQuestCount;

        /// <summary>
        /// Any nonzero flag counts as new, not only 1.
        /// </summary>
        public bool IsNew{get{return NewFlag != 0;}}

		/// <summary>
		/// Drops the folder and extension from BackgroundImage, so "img/bg_01.png" gives
		/// "Quest/BackGround/bg_01".
		/// </summary>
		public string GetBgPath()
		{
			return string.Format("Quest/BackGround/{0}", Path.GetFileNameWithoutExtension(BackgroundImage));
		}
	}
	
	public class CampaignInfo
	{
		public int ID;
		public int Value;
		
		/// <summary>
		/// Casts the raw ID with no range check, so an unknown ID becomes an unnamed enum value.
		/// </summary>
		public CampaignCategory GetCategory()
		{
			return (CampaignCategory)ID;
		}
	}
	
	public class AreaData : AbstractAreaData
	{
		public int WorldID;
		
		public System.DateTime OpenTime;
		
		public System.DateTime CloseTime;
		
		public System.DateTime DisplayOpenTime;
		
		public System.DateTime DisplayCloseTime;
        
		public int AreaType;
		public int ClearFlag;
        /// <summary>
        /// Only exactly 1 counts as cleared; 2 or any other nonzero value does not.
        /// </summary>
        public bool IsCleared{get{return ClearFlag == 1;}}
		
		public AreaType GetAreaType()
		{
			return (AreaType)this.AreaType;
		}
		
		/// <summary>
		/// CampaignInfo is always created here, so callers never see it null; it stays ID 0 and
		/// Value 0 when the node has no campaign_info.
		/// </summary>
		public static AreaData FromAPIResponse(int worldID, AreaCategory category, int areaID, WebAPI.Gen.GetUserAreaList.GetUserAreaListResponse.UserAreaListNode data)
		{
			var areaData =  new AreaData() {
				Category =  category,
				AreaID = areaID,
				AreaName = data.area_name,
				Rank = data.recommend_rank,
				BackgroundImage = data.background_img,
				CampaignInfo = new CampaignInfo(),
				NewFlag = data.new_flg,
				QuestCount = data.quest_count,
				ClearedQuestCount = data.clear_quest_count,
				WorldID = worldID,
				OpenTime = data.open_datetime,
				CloseTime = data.close_datetime,
				DisplayOpenTime = data.open_view_datetime,
				DisplayCloseTime = data.close_view_datetime,
				AreaType = data.area_type,
				ClearFlag = data.clear_flg
			};
			if (data.campaign_info != null)
			{
				areaData.CampaignInfo.ID = data.campaign_info.campaign_id;
				areaData.CampaignInfo.Value = data.campaign_info.campaign_value;
			}
			// Without map_area_info the chapter fields keep their defaults: 0, 0 and null.
			if (data.map_area_info != null)
			{
				areaData.ChapterID = data.map_area_info.area_id;
				areaData.ChapterNo = data.map_area_info.chapter;
				areaData.ChapterName = data.map_area_info.prefecture_name;
			}
			return areaData;
		}
	}
}
