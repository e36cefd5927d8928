/*
 * QuestConst holds fixed item and product IDs and looks up the two items in master data by the
 * ID's decimal string. QuestSaveData stores two things through DataStorage.Prefs with MsgPack: the
 * last area ID for each menu category and the selected category. Load starts from defaults and
 * overrides them with any stored data; a stored entry that fails to unpack is deleted, and the
 * defaults stay. Save writes both entries back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MsgPack;

namespace Quest{
	public static class QuestConst{
		public static readonly int DopingItemID = 501001;
		public static readonly int DefenseItemID = 501002;
		
		public static readonly int DopingProductID = 502001;
		public static readonly int DefenseProductID = 502003;

		public static Data.Gen.MstItem GetDopingItem ()
		{
			return  MasterData.Get<Data.Gen.MstItem>( DopingItemID.ToString());
		}
		public static Data.Gen.MstItem GetDefenseItem ()
		{
			return  MasterData.Get<Data.Gen.MstItem>( DefenseItemID.ToString());
		}
	}
}

namespace Quest
{
	public class QuestSaveData
	{
		static readonly string AreaIDKey = "quest_number_key";
		static readonly string CategoryKey = "quest_category_key";
		

		/// <summary>
		/// Maps each menu category to its last area ID, where -1 means no area is chosen.
		/// </summary>
		private Dictionary<MenuCategory, int> AreaIDTable;
		public MenuCategory Category;
		
		public static QuestSaveData Load()
		{
			var packer = new ObjectPacker();
			// Defaults are -1 for Story, Event and Nagoya, with Story selected.
			var q = new QuestSaveData() {
				AreaIDTable = new Dictionary<MenuCategory, int>()
				{
					{MenuCategory.Story, -1},
					{MenuCategory.Event, -1},
					{MenuCategory.Nagoya, -1},
				},
				Category = MenuCategory.Story,
			};

			try {
				var buff = DataStorage.Prefs.Load(AreaIDKey);
				if (buff != null) {
					var arr = packer.Unpack<int[]>(buff);
					// The array index becomes the key, so [5, -1, 7] maps categories 0, 1 and 2.
					// The loaded table replaces the defaults, so a shorter array leaves later
					// categories missing.
					q.AreaIDTable = arr.Select((x, i) => new { x, i }).ToDictionary(x => (MenuCategory)x.i, x => x.x);
				}
			} catch (Exception) {
				// A corrupt entry is removed so the next Load falls back to the defaults and does
				// not throw again.
				DataStorage.Prefs.Delete(AreaIDKey);
			}
			
			try {
				var buff = DataStorage.Prefs.Load(CategoryKey);
				if(buff != null){
					var arr = packer.Unpack<MenuCategory>(buff);
					q.Category = arr;
				}
			} catch (Exception) {
				DataStorage.Prefs.Delete(CategoryKey);
			}

			return q;
		}

		public void Save()
		{
			var packer = new ObjectPacker ();
			// Values are written in ascending key order, so Load only rebuilds the right keys when
			// the enum values run 0, 1, 2 and so on.
			var arr = AreaIDTable.OrderBy (x => x.Key).Select (x => x.Value).ToArray ();
			var buf = packer.Pack (arr);
			DataStorage.Prefs.Write (AreaIDKey, buf);
			
			var m_CategoryArr = Category;
			var m_Category_Buf = packer.Pack(m_CategoryArr);
			DataStorage.Prefs.Write(CategoryKey, m_Category_Buf);
		}
		
		/// <summary>
		/// Returns -1 for a category missing from the table, for example one beyond a shorter
		/// stored array.
		/// </summary>
		public  int GetAreaID(MenuCategory category)
		{
			if(!AreaIDTable.ContainsKey(category)){
				return -1;
			}
			
			return AreaIDTable[category];
		}
		
		public void SetAreaID(MenuCategory category, int areaID)
		{
			AreaIDTable[category] = areaID;
		}
	}
}
