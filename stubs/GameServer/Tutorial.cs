// Stand-in game server: the tutorial's steps and the name a new player registers.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>A name has 2 to 8 characters, as the client's name dialog tells the player.</summary>
		public const int MinNameLength = 2;
		public const int MaxNameLength = 8;
		/// <summary>The last step of the tutorial's first play (TutorialFlag.EndComment).</summary>
		public const int LastTutorialStep = 18;

		/// <summary>
		/// A player in the tutorial is guided through its quests one by one: an area lists its quests
		/// up to the first one not cleared, and a stage tells its prologue and epilogue talks.
		/// </summary>
		static bool InTutorial(PlayerState player)
		{
			return !player.IsTutorialFinished(LastTutorialStep);
		}

		/// <summary>Marks the step tutorial_flag (a TutorialFlag value) done and answers the whole status.</summary>
		[Api("/tutorial/update_tutorial_status.php")]
		Dictionary<string, object> UpdateTutorialStatus(ApiRequest request)
		{
			request.Player.FinishTutorial(request.Int("tutorial_flag"));
			return new Dictionary<string, object> { { "tutorial_status", request.Player.TutorialStatus } };
		}

		/// <summary>
		/// Sets the player's name, less the spaces around it. A name shorter than MinNameLength is
		/// 90102, one longer than MaxNameLength is 90103, and one with a character other than
		/// letters, digits and spaces (a symbol, a punctuation mark, a control character) is 90101.
		/// </summary>
		[Api("/player/regist_user_name.php")]
		Dictionary<string, object> RegistUserName(ApiRequest request)
		{
			var name = (request.String("player_name") ?? string.Empty).Trim();
			if (name.Length < MinNameLength)
			{
				throw new ApiError(90102, "name too short");
			}
			if (name.Length > MaxNameLength)
			{
				throw new ApiError(90103, "name too long");
			}
			if (!name.All(IsNameCharacter))
			{
				throw new ApiError(90101, "name has a forbidden character");
			}
			request.Player.Name = name;
			return new Dictionary<string, object> { { "player_name", name } };
		}

		static bool IsNameCharacter(char c)
		{
			switch (char.GetUnicodeCategory(c))
			{
				case UnicodeCategory.UppercaseLetter:
				case UnicodeCategory.LowercaseLetter:
				case UnicodeCategory.TitlecaseLetter:
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.OtherLetter:
				case UnicodeCategory.NonSpacingMark:
				case UnicodeCategory.SpacingCombiningMark:
				case UnicodeCategory.DecimalDigitNumber:
				case UnicodeCategory.SpaceSeparator:
					return true;
			}
			return false;
		}
	}
}
