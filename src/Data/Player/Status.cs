using System;

namespace Data.Player
{
	/// <summary>
	/// The player's status (player_info and pvp_info of GetMypageInfo).
	/// </summary>
	public class Status
	{
		public string Name { get; set; }
		public int Level { get; set; }
		public int Exp { get; set; }
		public int CardExp { get; set; }
		public int Grade { get; set; }
		public int GradePoint { get; set; }
		public int Stones { get; set; }
		public int Gold { get; set; }
		public int Medal { get; set; }
		/// <summary>AP at the time it was sent; PlayerStatusExtension.MathAP adds what has recovered since.</summary>
		public int AP { get; set; }
		public int MaxAP { get; set; }
		/// <summary>When AP is full again.</summary>
		public DateTime RecoveryTime { get; set; }
		public int PartyCost { get; set; }
		public int CardCapacity { get; set; }
		public int FriendCapacity { get; set; }
		public bool BirthdayRegisterFlag { get; set; }
		/// <summary>
		/// One character per TutorialFlag: flag n is character n-1, '0' while not done.
		/// </summary>
		public string TutorialStatus { get; set; }
		public int PvpStatus { get; set; }
		public DateTime PvpRecoveryTime { get; set; }
		public int PvpUnlockCondition { get; set; }
	}
}
