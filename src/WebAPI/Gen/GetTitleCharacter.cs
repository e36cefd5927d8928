/*
 * Declares the session call to /player/get_title_character.php, whose reply carries
 * view_characters as a HashResponse of plain int values.
 */
using WebAPI;

namespace WebAPI.Gen
{
	public class GetTitleCharacter : GenAPI<GetTitleCharacter.GetTitleCharacterResponse>
	{
		public GetTitleCharacter()
		{
			this.useSession = true;
			this.url = "/player/get_title_character.php";
		}

		public class GetTitleCharacterResponse : SessionResponse
		{
			public HashResponse<int> view_characters { get; set; }
		}
	}
}
