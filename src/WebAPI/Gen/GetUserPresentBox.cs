/*
 * Declares the session call to /present_box/get_user_present_box.php. The reply gives
 * present_count and two HashResponse groups: presents still to be received and presents already
 * received. PresentManager's reply repeats this shape with its own nested types.
 */
using System;
using WebAPI;

namespace WebAPI.Gen
{
	public class GetUserPresentBox : GenAPI<GetUserPresentBox.GetUserPresentBoxResponse>
	{
		public GetUserPresentBox()
		{
			this.useSession = true;
			this.url = "/present_box/get_user_present_box.php";
		}

		public class GetUserPresentBoxResponse : SessionResponse
		{
			public int present_count { get; set; }

			public HashResponse<PresentList> present_list { get; set; }

			public HashResponse<ReceivedPresentList> received_present_list { get; set; }

			/// <summary>
			/// A pending present whose receive_limit is a DateTime.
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

			/// <summary>
			/// Has the same properties as PresentList plus receive_date. The two are unrelated
			/// types, so moving a value between them means copying each field.
			/// </summary>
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
