using WebAPI;

namespace WebAPI.Gen
{
	/// <summary>
	/// Session-bound call for the news shown in the message box, one banner per entry.
	/// </summary>
	public class GetInformationList : GenAPI<GetInformationList.GetInformationListResponse>
	{
		public GetInformationList()
		{
			this.useSession = true;
			this.url = "/game/get_information_list.php";
		}

		public class GetInformationListResponse : SessionResponse
		{
			public HashResponse<InformationList> information_list { get; set; }

			public class InformationList
			{
				/// <summary>
				/// Position in the list; the columns are named after it so that the grid sorts by
				/// it.
				/// </summary>
				public int order { get; set; }

				/// <summary>
				/// One of the MessageBoxListColumn TYPE_ values, 1 to 8.
				/// </summary>
				public int category { get; set; }

				/// <summary>
				/// Paths under WebAPIConf.StorageServerPath.
				/// </summary>
				public string banner_img { get; set; }

				public string detail_url { get; set; }
			}
		}
	}
}
