/*
 * Carries one quest's identifying and display data, filled through the full constructor or the
 * settable properties.
 */
namespace Battle.Main
{
	public class QuestInfo
	{
		public QuestInfo()
		{
		}
		/// <summary>
		/// Copies every argument into its matching property; ChapterName is not stored but
		/// computed.
		/// </summary>
		public QuestInfo(int questId, int areaManagedId, int areaType, int defenseStatus, int difficulty, int consumAp, int chapterNo, string areaName, string questName, bool isNagoyaQuest)
		{
			this.QuestId = questId;
			this.AreaManagedId = areaManagedId;
			this.AreaType = areaType;
			this.DefenseStatus = defenseStatus;
			this.Difficulty = difficulty;
			this.ConsumAp = consumAp;
			this.ChapterNo = chapterNo;
			this.AreaName = areaName;
			this.QuestName = questName;
			this.IsNagoyaQuest = isNagoyaQuest;
		}
		
		public int QuestId { get; set; }
		public int AreaManagedId { get; set; }
		public int AreaType { get; set; }
		public int DefenseStatus { get; set; }
		public int Difficulty { get; set; }
		public int ConsumAp { get; set; }
		public int ChapterNo { get; set; }
		public string AreaName { get; set; }
		/// <summary>
		/// Recomputed on each read: chapter 3 with area name X gives "第3章 X".
		/// </summary>
		public string ChapterName { get { return string.Format("第{0}章 {1}", this.ChapterNo, this.AreaName); } }
		public string QuestName { get; set; }
		public bool IsNagoyaQuest { get; set; }
	}
}
