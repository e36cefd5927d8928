/*
 * Holds asset bundle settings shared across the program and builds the list of bundle paths for
 * the first download. Two read-only strings and a writable CRC switch sit beside a writable table
 * of bundle category folders. GetInitialDownloadAssets is a lazy iterator that yields one
 * "Category/name" string per asset, walking a fixed sequence of groups: atlases, battle
 * backgrounds, battle IDs, cards with their icons, card UI, items, quest backgrounds, SD
 * characters, story backgrounds, story characters, tutorial slides and tutorial text. Every prefix
 * it emits matches an entry of BundleCategories spelled exactly, including the differing
 * capitalisation of BackGround and Background.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// All members are static, so there is no instance and all state lasts for the whole process.
/// GetInitialDownloadAssets uses yield return, so no list is built up front. Each enumeration
/// re-runs the loops from the top and reads AtlasInfo.RefAtlases only when it reaches the first
/// loop, and output order always follows the loop order. BundleCategories is a public array that is
/// not readonly, so any code can replace it or overwrite its entries. The iterator never reads that
/// array and hard-codes its own prefixes, so editing one leaves the other unchanged. The four slide
/// loops near the end all use the Tutorial/Slide prefix despite their separate headings.
/// </summary>
public static class AssetConf
{
	// ----------
	// Datas
	public static readonly string BundleFilterKey = "BUNDLE_FILTER_KEY_PLACEHOLDER";

	/// <summary>
	/// Like BundleFilterKey above, readonly means this can be assigned only by its initializer when
	/// the type is first set up. No code can reassign it later, unlike CheckCRC below. It is kept
	/// as a plain string, and nothing in this class converts it, checks its length or pairs it with
	/// the key.
	/// </summary>
	public static readonly string BundleFilterIV = "BUNDLE_FILTER_IV_PLACEHOLDER";

	/// <summary>
	/// This is a plain public static field rather than readonly. It starts true and any code may
	/// switch it at runtime. Because it is shared, one change is seen by every later reader in the
	/// process. Nothing in this class ever resets it to its starting value.
	/// </summary>
	public static bool CheckCRC = true;

	// Assume making bundles at the time.
	public static string[] BundleCategories = new string[]
	{
		"Atlas",
		"Battle/BackGround",
		"Battle/BattleMain",
		"Battle/BattlePvp",
		"Card",
		"CardIcon",
		"CardUI",
		"Gasha",
		"Item",
		"Lobby",
		"Mypage",
		"Quest/BackGround",
		"Ranking",
		"SDChar",
		"Story/Background",
		"Story/Character",
		"Tutorial/Slide",
		"Tutorial/Text",
		"Voice",
	};

	// ----------
	// Functions
	// Assets downloaded at initialization.
	public static IEnumerable<string> GetInitialDownloadAssets()
	{
		// Atlas.
		foreach (var x in AtlasInfo.RefAtlases)
			yield return string.Format("Atlas/{0}", x.name);

		// Background.
		foreach (var x in new string[]
		{
			"battle_bg_city", "battle_bg_city_e", "battle_bg_city_n",
			"battle_bg_park", "battle_bg_park_e", "battle_bg_park_n",
			"battle_bg_sewer", "battle_bg_sewer_e", "battle_bg_sewer_n",
			"battle_bg_underground", "battle_bg_underground_e", "battle_bg_underground_n"
		})
			yield return string.Format("Battle/BackGround/{0}", x);

        // Demon.
        foreach (var i in new int[] { 201002005, 201016007, 201017006, 201018006, 201020005, 201021005, 201026005, 201027005, 201028005,201024005,201025005, 201051009, 201052010 })
			yield return string.Format("Battle/BattleMain/{0}", i);

		// Card.
		foreach (var i in new int[] {
			101001102, 101001201, 101001202, 101001301, 101001401, 101002201,
			101002301, 101003101, 101003102, 101003103, 101003201, 101003301, 101003401, 101004101,
			101004102, 101004103, 101004201, 101004301, 101004401, 101005101, 101005102, 101005201,
			101005301, 101005401, 101006101, 101006102, 101006201, 101006301, 101006401, 101007101,
			101007201, 101007301, 101007302, 101010101, 101010201, 101010301, 101008101, 101008201,
			101008301, 101009101, 101009201, 101009301, 101011101, 101011201, 101011301, 101012101,
			101012201, 101012301, 101013101, 101013201, 101013301, 101014101, 101014201, 101016201,
			101017101, 101017201, 101017301, 101018201, 101019201, 101020101, 101020201, 101020301,
			101021101, 101021201, 101021301, 101024101, 101024102, 101024103, 101024104, 101024105,
			101024201, 101024202, 101024203, 101024204, 101024105, 101025101, 101025102, 101025103,
			101025104, 101025105, 101025201, 101025202, 101025203, 101025204, 101025205, 101026101,
			101026102, 101026103, 101026104, 101026105, 101026201, 101026202, 101026203, 101026204,
			101026205, 101027101, 101027102, 101027103, 101027104, 101027105, 101027201, 101027202,
			101027203, 101027204, 101027205, 101028101, 101028102, 101028103, 101028104, 101028105,
			101028201, 101028202, 101028203, 101028204, 101028205, 101029101, 101029102, 101029103,
			101029104, 101029105, 101030101, 101030102, 101030103, 101030104, 101030105 })
		{
			// Each card id yields two paths back to back, the card bundle and then its icon. This
			// group therefore emits twice as many strings as ids, and a consumer sees them
			// interleaved rather than all cards first. For example, 101001102 gives
			// "Card/101001102" followed by "CardIcon/chara_icon_101001102". The int is formatted
			// without a format specifier, so the nine digits appear as written with no padding or
			// separators. Nothing filters repeats, so an id present more than once in the array
			// produces its pair of paths again.
			yield return string.Format("Card/{0}", i);

			// Icon.
			yield return string.Format("CardIcon/chara_icon_{0}", i);
		}

		// Background.
		foreach (var x in new string[] {
			"background_card_dark",
			"background_card_fire",
			"background_card_harajuku", "background_card_harajuku_e", "background_card_harajuku_n",
			"background_card_light",
			"background_card_omotesando", "background_card_omotesando_e", "background_card_omotesando_n",
			"background_card_school", "background_card_school_e", "background_card_school_n",
			"background_card_shibaurafutou", "background_card_shibaurafutou_e", "background_card_shibaurafutou_n",
			"background_card_shibuya", "background_card_shibuya_e", "background_card_shibuya_n",
			"background_card_shinjuku", "background_card_shinjuku5", "background_card_shinjuku5_e", "background_card_shinjuku5_n", "background_card_shinjuku_e", "background_card_shinjuku_n",
			"background_card_vampire", "background_card_vampire_e", "background_card_vampire_n",
			"background_card_water", "background_card_wood",
			"background_chara_bg_n", "background_chara_bg_r", "background_chara_bg_sr_hum", "background_chara_bg_ssr_hum" })
			yield return string.Format("CardUI/{0}", x);

		// Item
		foreach (var x in new string[] { "item_icon_501001","item_icon_501002", "thumbnail_chara_exp", "thumbnail_gold", "thumbnail_medal", "thumbnail_stone" })
			yield return string.Format("Item/{0}", x);

		// Background.
		foreach (var x in new string[]
		{
			"quest_harajuku", "quest_harajuku_e", "quest_harajuku_n",
			"quest_omotesando", "quest_omotesando_e", "quest_omotesando_n",
			"quest_school", "quest_school_e", "quest_school_n",
			"quest_shibaurafutou", "quest_shibaurafutou_e", "quest_shibaurafutou_n",
			"quest_shibuya", "quest_shibuya_e", "quest_shibuya_n",
			"quest_shinjuku", "quest_shinjuku_e", "quest_shinjuku_n",
			"quest_shinjuku5", "quest_shinjuku5_e", "quest_shinjuku5_n",
			"quest_vampire", "quest_vampire_e", "quest_vampire_n"
		})
			yield return string.Format("Quest/BackGround/{0}", x);

		// SD Chara.
		foreach (var i in new int[] {
			101001001, 101001002, 101001003, 101001004, 101002001, 101002005, 101003001, 101003002,
			101003003, 101003004, 101004001, 101004002, 101004003, 101004004, 101005002, 101005003,
			101005004, 101006002, 101006003, 101006004, 101007004, 101008004, 101009004, 101010004,
			101011004, 101012004, 101013004, 101014004, 101016007, 101017006, 101018006, 101020005,
			101021005, 101024005, 101025005, 101026005, 101027005, 101028005, 101029004, 101030004 })
			yield return string.Format("SDChar/chara_sd_{0}", i);

		// Background.
		foreach (var x in new string[]
		{
			"harajuku", "harajuku_e", "harajuku_n",
			"omotesando", "omotesando_e", "omotesando_n",
			"school", "school_e", "school_n",
			"shibaurafutou", "shibaurafutou_e", "shibaurafutou_n",
			"shibuya", "shibuya_e", "shibuya_n",
			"shinjuku", "shinjuku_e", "shinjuku_n",
			"shinjuku5", "shinjuku5_e", "shinjuku5_n",
			"vampire", "vampire_e", "vampire_n" })
			yield return string.Format("Story/Background/{0}", x);

		// Character.
		foreach (var x in new string[]
		{
			"asuramaru_009_001", "asuramaru_009_002","asuramaru_009_007",
			"crowley_005_001","crowley_005_002","crowley_005_005",
			"ferid_005_001", "ferid_005_002", "ferid_005_005",
			"guren_004_001","guren_004_003","guren_004_007","guren_normal",
			"kureto_004_001","kureto_004_002","kureto_004_003",
			"kurul_005_001","kurul_005_002","kurul_005_003",
			"lacus_005_001","lacus_005_002","lacus_005_003",
			"mikaela_001_001", "mikaela_001_002", "mikaela_001_004",
			"mikaela_005_001", "mikaela_005_003", "mikaela_005_007",
			"mito_004_001","mito_004_003","mito_004_007",
			"mitsuba_004_001","mitsuba_004_003","mitsuba_004_007","mitsuba_normal",
			"noin_009_001",
			"norito_004_001","norito_004_002","norito_004_005",
			"rene_005_001","rene_005_002","rene_005_003",
			"sakamoto_004_001",
			"sayuri_004_001","sayuri_004_003","sayuri_004_005",
			"seishiro_004_001","seishiro_004_003",
			"shigure_004_001",
			"shiho_001_001","shiho_001_003","shiho_001_004",
			"shiho_003_001", "shiho_003_003", "shiho_003_007",
			"shiho_004_001","shiho_004_003","shiho_004_007","shiho_normal",
			"shinoa_003_001","shinoa_003_002","shinoa_003_007",
			"shinoa_004_001","shinoa_004_002","shinoa_004_007","shinoa_normal",
			"shinya_004_001","shinya_004_002","shinya_004_005",
			"sigure_004_001","sigure_004_005","sigure_004_007",
			"takanashi_004_001",
			"yoichi_001_001"	,"yoichi_001_004","yoichi_001_007",
			"yoichi_003_001", "yoichi_003_004", "yoichi_003_007",
			"yoichi_004_001","yoichi_004_004","yoichi_004_007","yoichi_demon_normal","yoichi_normal",
			"yoichi_oni_003_001","yoichi_oni_003_007",
			"yuichiro_001_001","yuichiro_001_003","yuichiro_001_004",
			"yuichiro_003_001", "yuichiro_003_003", "yuichiro_003_007" ,
			"yuichiro_004_001","yuichiro_004_003","yuichiro_004_007",
			"yuichiro_normal"})
			yield return string.Format("Story/Character/{0}", x);

		// Tutorial/Slide
		foreach (var x in new string[] { "44-1_1", "44-1_2", "44-1_3", "44-1_4", "44-1_5" })
			yield return string.Format("Tutorial/Slide/{0}", x);

		// Story
		foreach (var x in new string[] { "47-1_1", "47-1_2", "47-1_3", "47-1_4", "47-1_5", "47-1_6", "47-1_7", "47-1_8" })
			yield return string.Format("Tutorial/Slide/{0}", x);

		// Gasha
		foreach (var x in new string[] { "51-1_1", "51-1_2", "51-1_3", "51-1_4", "51-1_5" })
			yield return string.Format("Tutorial/Slide/{0}", x);

		// Result(MyPage)Reward
		foreach (var x in new string[] { "54-1_1", "54-1_2", "54-1_3" })
			yield return string.Format("Tutorial/Slide/{0}", x);

		//TutorialText
		foreach (var x in new string[]
		{
			"TutorialPrologueScenarioScript",
			"TutorialPhase01_Area1_Select",
			"TutorialPhase01_Quest1_Select",
			"TutorialPhase02_Battle01_Intro",
			"TutorialPhase02_Battle02_Conditions",
			"TutorialPhase02_Battle03_ProgressBar01_Intro",
			"TutorialPhase02_Battle03_ProgressBar02_Base",
			"TutorialPhase02_Battle03_ProgressBar03_Player",
			"TutorialPhase02_Battle03_ProgressBar04_Enemy",
			"TutorialPhase02_Battle03_ProgressBar05_Distance",
			"TutorialPhase02_Battle04_Sortie01_Intro",
			"TutorialPhase02_Battle04_Sortie02",
			"TutorialPhase02_Battle05_AutoAttack",
			"TutorialPhase02_Battle06_Strength01_Intro",
			"TutorialPhase02_Battle06_Strength02",
			"TutorialPhase02_Battle06_Strength03_Step",
			"TutorialPhase02_Battle07_Cost01_Intro",
			"TutorialPhase02_Battle07_Cost02",
			"TutorialPhase02_Battle07_Cost03_Recovery",
			"TutorialPhase02_Battle08_Cost04_Intro",
			"TutorialPhase02_Battle08_Cost05_LvUp",
			"TutorialPhase02_Battle08_Cost06_Merit",
			"TutorialPhase02_Battle09_Summary",
			"TutorialPhase02_Battle10_Result",
			"TutorialPhase03_Area2_Select",
			"TutorialPhase03_Gasha01_Intro",
			"TutorialPhase03_Gasha02_",
			"TutorialPhase03_Gasha03_Lottery",
			"TutorialPhase03_Quest2_Select",
			"TutorialPhase03_Reward",
			"TutorialPhase03_Support2_Select",
			"TutorialPhase03_Troops",
			"TutorialPhase04_Battle01_Intro",
			"TutorialPhase04_Battle02_Review",
			"TutorialPhase04_Battle03_Special01_Intro",
			"TutorialPhase04_Battle03_Special02",
			"TutorialPhase04_Battle04_Supporters",
			"TutorialPhase04_Battle05_Attribute01_Intro",
			"TutorialPhase04_Battle05_Attribute02_Overview",
			"TutorialPhase04_Battle05_Attribute03_Display",
			"TutorialPhase04_Battle05_Attribute04_Correlation",
			"TutorialPhase04_Battle06_Move01_Intro",
			"TutorialPhase04_Battle06_Move02_Gauge",
			"TutorialPhase04_Battle06_Move03_Overview",
			"TutorialPhase04_Battle06_Place01_Intro",
			"TutorialPhase04_Battle06_Place02_Overview",
			"TutorialPhase04_Battle07_AllAttack01_Intro",
			"TutorialPhase04_Battle07_AllAttack02_Break",
			"TutorialPhase04_Battle08_Save01_Intro",
			"TutorialPhase04_Battle08_Save02",
			"TutorialPhase04_Battle09_PlaceChange01_Intro",
			"TutorialPhase04_Battle09_PlaceChange02_Flick",
			"TutorialPhase04_Battle09_Summary",
			"TutorialPhase05_Defense",
			"TutorialPhase05_Medal01_Intro",
			"TutorialPhase05_Medal02",
			"TutorialPhase05_MyPage",
			"TutorialPhase05_Title"
	})
			yield return string.Format("Tutorial/Text/{0}", x);
	}
}
