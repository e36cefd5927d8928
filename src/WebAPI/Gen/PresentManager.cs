/*
 * Declares the session call to /present_box/present_manager.php, sending mode and present_id as
 * form fields. The reply puts the outcome in result: a receive limit, what was received, what was
 * left unreceived and a delete count. It then repeats the box listing shape of GetUserPresentBox:
 * present_count plus pending and received HashResponse groups. The nested list types belong to
 * this class and are separate from those in GetUserPresentBox.
 */
using System;
using WebAPI;

namespace WebAPI.Gen
{
	public class PresentManager : GenAPI<PresentManager.PresentManagerResponse>
	{
		/// <summary>
		/// Both ints are sent unchanged; the constructor does not check mode or present_id.
		/// </summary>
		public PresentManager(int mode, int present_id)
		{
			this.useSession = true;
			this.url = "/present_box/present_manager.php";
			AddFormField("mode", mode);
			AddFormField("present_id", present_id);
		}

		public class PresentManagerResponse : SessionResponse
		{
			public Result result { get; set; }

			public int present_count { get; set; }

			public HashResponse<PresentList> present_list { get; set; }

			public HashResponse<ReceivedPresentList> received_present_list { get; set; }

			public class Result
			{
				/// <summary>
				/// This is an int, while receive_limit on the present entries is a DateTime. The
				/// name is spelled recieve_limit.
				/// </summary>
				public int recieve_limit { get; set; }

				public ReceivedInfo received_info { get; set; }

				public ReceivedList received_list { get; set; }

				public UnreceivedList unreceived_list { get; set; }

				public int delete_count { get; set; }
			}

			public class ReceivedInfo
			{
				public int category { get; set; }

				public int id { get; set; }

				public int count { get; set; }
			}

			/// <summary>
			/// Has the same properties as UnreceivedList. item is a HashResponse of int values,
			/// while stone, medal, card, gold and card_exp are single totals.
			/// </summary>
			public class ReceivedList
			{
				public int stone { get; set; }

				public int medal { get; set; }

				public int card { get; set; }

				public HashResponse<int> item { get; set; }

				public int gold { get; set; }

				public int card_exp { get; set; }
			}

			public class UnreceivedList
			{
				public int stone { get; set; }

				public int medal { get; set; }

				public int card { get; set; }

				public HashResponse<int> item { get; set; }

				public int gold { get; set; }

				public int card_exp { get; set; }
			}

			/// <summary>
			/// Has the same properties as GetUserPresentBox's PresentList but is a separate type,
			/// so values must be copied to move between the two replies.
			/// </summary>
			public class PresentList
			{
				public string title { get; set; }

				public string text { get; set; }

				public string name { get; set; }

				public int count { get; set; }

				public DateTime receive_limit { get; set; }

				public int id { get; set; }

				public int category { get; set; }

				public int level { get; set; }
			}

			public class ReceivedPresentList
			{
				public string title { get; set; }

				public string text { get; set; }

				public string name { get; set; }

				public int count { get; set; }

				public DateTime receive_limit { get; set; }

				public DateTime receive_date { get; set; }

				public int id { get; set; }

				public int category { get; set; }

				public int level { get; set; }
			}
		}
	}
}
