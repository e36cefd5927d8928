/*
 * Declares the session call to /quest/get_user_area_list.php and the area data it returns.
 * user_area_list is a HashResponse of UserAreaList values. Each UserAreaList maps string keys to
 * further HashResponses of UserAreaListNode and also has a defense_area group. The response also
 * carries new_area_flg, defense_status and vampire_call_flg. The response's own properties are
 * mixed in with its nested type declarations, so its members appear both above and below those
 * types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WebAPI;

namespace WebAPI.Gen
{
	public class GetUserAreaList : GenAPI<GetUserAreaList.GetUserAreaListResponse>
	{
		public GetUserAreaList()
		{
			this.useSession = true;
			this.url = "/quest/get_user_area_list.php";
		}

		public class GetUserAreaListResponse : SessionResponse
		{
			public class UserAreaList
			{
				/// <summary>
				/// Each key returns a whole HashResponse of nodes, not a single node. Reading an
				/// absent key throws KeyNotFoundException, and assigning a key replaces any
				/// existing group.
				/// </summary>
				public HashResponse<UserAreaListNode> this[string key]
				{
					get { return _user_area_list_node[key]; }
					set { _user_area_list_node[key] = value; }
				}

				/// <summary>
				/// Lists only the keys set through the indexer. defense_area is a separate property
				/// and never appears here.
				/// </summary>
				public IEnumerable<string> Keys { get { return _user_area_list_node.Keys; } }

				private Dictionary<string, HashResponse<UserAreaListNode>> _user_area_list_node = new Dictionary<string, HashResponse<UserAreaListNode>>();

				public HashResponse<DefenseArea> defense_area { get; set; }
			}

			/// <summary>
			/// Opening, closing, view-opening and view-closing times are four separate DateTime
			/// values, and nothing in this type relates them.
			/// </summary>
			public class UserAreaListNode
			{
				public string area_name { get; set; }

				public string recommend_rank { get; set; }

				public DateTime open_datetime { get; set; }

				public DateTime close_datetime { get; set; }

				public DateTime open_view_datetime { get; set; }

				public DateTime close_view_datetime { get; set; }

				public string background_img { get; set; }

				public CampaignInfo campaign_info { get; set; }

				public MapAreaInfo map_area_info { get; set; }

				public int new_flg { get; set; }

				public int quest_count { get; set; }

				public int clear_quest_count { get; set; }

				public int area_type { get; set; }

				public int clear_flg { get; set; }
			}

			/// <summary>
			/// Both UserAreaListNode and DefenseArea in this reply use this type.
			/// </summary>
			public class CampaignInfo
			{
				public int campaign_id { get; set; }

				public int campaign_value { get; set; }
			}

			public class MapAreaInfo
			{
				public int area_id { get; set; }

				public int chapter { get; set; }

				public string prefecture_name { get; set; }
			}

			/// <summary>
			/// An area of the defense kind. It has its own defense and recover windows, each a
			/// start and end DateTime pair, plus a release_cost.
			/// </summary>
			public class DefenseArea
			{
				public int enemy_type { get; set; }

				public int difficulity { get; set; }

				public string name { get; set; }

				public string recommend_rank { get; set; }

				public string background_img { get; set; }

				public CampaignInfo campaign_info { get; set; }

				public MapAreaInfo map_area_info { get; set; }

				public int new_flg { get; set; }

				public int status { get; set; }

				public DateTime defense_start_date { get; set; }

				public DateTime defense_end_date { get; set; }

				public DateTime recover_start_date { get; set; }

				public DateTime recover_end_date { get; set; }

				public int quest_count { get; set; }

				public int cleared_quest_count { get; set; }

				public int release_cost { get; set; }
			}

			/// <summary>
			/// This adds a third level: the outer HashResponse holds UserAreaList values, their
			/// string keys lead to inner HashResponses, and those hold the nodes.
			/// </summary>
			public HashResponse<UserAreaList> user_area_list { get; set; }

			public int new_area_flg { get; set; }

			public DefenseStatus defense_status { get; set; }

			public class DefenseStatus
			{
				public int direction_status { get; set; }

				public int direction_area_id { get; set; }
			}

			public int vampire_call_flg { get; set; }
		}
	}
}
