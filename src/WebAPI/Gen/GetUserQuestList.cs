/*
 * Declares the session call to /quest/get_user_quest_list.php for one area, sending
 * area_manager_id and area_status as form fields. The reply returns area_status together with the
 * area's quests, rates and recommended ranks.
 */
using WebAPI;
using System.Collections.Generic;

namespace WebAPI.Gen
{
public class GetUserQuestList: GenAPI<GetUserQuestList.GetUserQuestListResponse>
{
	/// <summary>
	/// Both form fields are added during construction, so each instance is tied to one area and
	/// status. A different area needs a new instance.
	/// </summary>
	public GetUserQuestList(int area_manager_id, int area_status)
	{
		this.useSession = true;
		this.url = "/quest/get_user_quest_list.php";
		AddFormField("area_manager_id", area_manager_id);
		AddFormField("area_status", area_status);
	}
	
	public class GetUserQuestListResponse : SessionResponse
	{
		public int area_status  { get; set; }

		public UserQuestList user_quest_list  { get; set; }

		public class UserQuestList
		{
			/// <summary>
			/// Quests arrive as an ordered List, while area_rate and recommend_rank are
			/// HashResponse collections of int and string values.
			/// </summary>
			public List<QuestList> quest_list  { get; set; }

			public HashResponse<int> area_rate  { get; set; }

			public HashResponse<string> recommend_rank  { get; set; }
		}

		public class QuestList
		{
			public int quest_id  { get; set; }

			public int difficulity  { get; set; }

			public string quest_name  { get; set; }

			public int attribute  { get; set; }

			public int cond_id  { get; set; }

			public int cond_param  { get; set; }

			public int consume_stamina  { get; set; }

			public int arrival_enemy_count  { get; set; }

			public int best_value  { get; set; }

			public int clear_count  { get; set; }

			public int new_flg  { get; set; }

			public int clear_limit  { get; set; }

			public int enabled  { get; set; }

			public FieldEffect field_effect  { get; set; }
		}

		/// <summary>
		/// These are declared separately from GetTmpBattle's FieldEffect and EffectList. Despite
		/// identical shapes, the types are not interchangeable.
		/// </summary>
		public class FieldEffect
		{
			public int attribute  { get; set; }

			public HashResponse<EffectList> effect_list  { get; set; }
		}

		public class EffectList
		{
			public string text  { get; set; }

			public int effect  { get; set; }

			public int effect_param  { get; set; }

			public int cond1  { get; set; }

			public int cond1_param  { get; set; }

			public int cond2  { get; set; }

			public int cond2_param  { get; set; }
		}
	}
}
}
