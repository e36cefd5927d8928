/*
 * Describes the session request to /ranking/get_ranking_list.php and the shape of its reply:
 * rankings running now and rankings just ended, each held as string-keyed nodes plus a separate
 * pvp entry. The constructor only sets the endpoint and session flag on the GenAPI base. The
 * response types are plain property holders that other code fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WebAPI;

namespace WebAPI.Gen
{
	public class GetRankingList : GenAPI<GetRankingList.GetRankingListResponse>
	{
		public GetRankingList()
		{
			this.useSession = true;
			this.url = "/ranking/get_ranking_list.php";
		}

		public class GetRankingListResponse : SessionResponse
		{
			public NowRankingList now_ranking_list { get; set; }

			public LastRankingList last_ranking_list { get; set; }

			public class NowRankingList
			{
				/// <summary>
				/// Reading a key that was never stored throws KeyNotFoundException from the
				/// dictionary. Assigning a key adds the entry or replaces the existing one.
				/// </summary>
				public NowRankingListNode this[string key]
				{
					get { return _now_ranking_list_node[key]; }
					set { _now_ranking_list_node[key] = value; }
				}

				/// <summary>
				/// This is a live view of the dictionary keys, so it changes as entries are set.
				/// Assigning through the indexer while enumerating it throws
				/// InvalidOperationException.
				/// </summary>
				public IEnumerable<string> Keys { get { return _now_ranking_list_node.Keys; } }

				private Dictionary<string, NowRankingListNode> _now_ranking_list_node = new Dictionary<string, NowRankingListNode>();

				/// <summary>
				/// Kept apart from the keyed nodes, so it never appears in Keys.
				/// </summary>
				public Pvp pvp { get; set; }
			}

			public class NowRankingListNode
			{
				public int ranking_id { get; set; }

				public int category { get; set; }

				public int ranking_type { get; set; }

				public string name { get; set; }

				public DateTime start_date { get; set; }

				public DateTime end_date { get; set; }

				public string banner_img { get; set; }

				/// <summary>
				/// Only current-ranking nodes have this property; LastRankingListNode has no
				/// counterpart.
				/// </summary>
				public string last_uuid { get; set; }

				public int order { get; set; }
			}

			public class Pvp
			{
				public int pvp_id { get; set; }

				public int pvp_num { get; set; }

				public string pvp_name { get; set; }

				public string banner_img { get; set; }

				public DateTime start_date { get; set; }

				public DateTime end_date { get; set; }

				public int order { get; set; }

				public int status { get; set; }
			}

			public class LastRankingList
			{
				/// <summary>
				/// Follows the same lookup rules as NowRankingList: a missing key throws and an
				/// assignment overwrites.
				/// </summary>
				public LastRankingListNode this[string key]
				{
					get { return _last_ranking_list_node[key]; }
					set { _last_ranking_list_node[key] = value; }
				}

				public IEnumerable<string> Keys { get { return _last_ranking_list_node.Keys; } }

				private Dictionary<string, LastRankingListNode> _last_ranking_list_node = new Dictionary<string, LastRankingListNode>();

				public Pvp pvp { get; set; }
			}

			public class LastRankingListNode
			{
				public int ranking_id { get; set; }

				public int category { get; set; }

				public int ranking_type { get; set; }

				public string name { get; set; }

				public DateTime start_date { get; set; }

				public DateTime end_date { get; set; }

				public string banner_img { get; set; }

				public int order { get; set; }
			}
		}
	}
}
