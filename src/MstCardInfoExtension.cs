/*
 * Extension methods on card master records that turn their ids into resource paths and look up
 * related master data. For example, mci_id 1001 gives an image path of
 * "Card/1001/chara_card_1001".
 */
using System.Linq;

public static class MstCardInfoExtension {
	public static string GetIconPath(this Data.Gen.MstCardInfo info) {
		return string.Format("CardIcon/chara_icon_{0}", info.mci_id);
	}

	public static string GetImagePath(this Data.Gen.MstCardInfo info) {
		return string.Format("Card/{0}/chara_card_{0}", info.mci_id);
	}

	public static string GetGrowImagePath(this Data.Gen.MstCardInfo info) {
		return string.Format("Card/{0}/chara_grow_{0}", info.mci_id);
	}

	/// <summary>
	/// The background path uses mci_bg_image rather than mci_id, so several cards can share one
	/// background.
	/// </summary>
	public static string GetBgPath(this Data.Gen.MstCardInfo info) {
		return string.Format("CardUI/background_{0}", info.mci_bg_image);
	}

	public static string GetMypageImagePath(this Data.Gen.MstCardInfo info) {
		return string.Format("Card/{0}/chara_mypage_{0}", info.mci_id);
	}

	public static string GetBattlePanelImagePath(this Data.Gen.MstCardInfo info) {
		return string.Format("Card/{0}/chara_battle_icon_{0}", info.mci_id);
	}

	/// <summary>
	/// SD character sprites are keyed by mci_sd_image, not by the card id.
	/// </summary>
	public static string GetSDCharPath(this Data.Gen.MstCardInfo info) {
		return string.Format("SDChar/chara_sd_{0}", info.mci_sd_image);
	}

	public static string GetSkillCutinPath(this Data.Gen.MstCardInfo info) {
		return string.Format("Card/{0}/chara_skill_{0}", info.mci_id);
	}

	public static string GetUnisonCutinPath(this Data.Gen.MstCardInfo info) {
		return string.Format("Card/{0}/chara_unison_{0}", info.mci_id);
	}

	/// <summary>
	/// A leader skill id of 0 means the card has none, so null is returned without querying
	/// MasterData.
	/// </summary>
	public static Data.Gen.MstLeaderSkill GetLeaderSkill(this Data.Gen.MstCardInfo info) {
		if(info.mci_leaderskill_id == 0) {
			return null;
		}

		return MasterData.Get<Data.Gen.MstLeaderSkill>(info.mci_leaderskill_id.ToString());
	}

	/// <summary>
	/// Returns the number of the highest special-skill slot with a non-zero id; slots are checked
	/// from 4 down, so a card with slots 1 and 3 set gives 3 even though slot 2 is empty.
	/// </summary>
	public static int GetLimitSkillLevel(this Data.Gen.MstCardInfo info) {
		if(info.mci_specialskill4_id != 0) {
			return 4;
		}

		if(info.mci_specialskill3_id != 0) {
			return 3;
		}

		if(info.mci_specialskill2_id != 0) {
			return 2;
		}

		if(info.mci_specialskill1_id != 0) {
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Sell prices are grouped under the card type id; the first row whose rarity equals the card's
	/// is returned, or null if no row matches.
	/// </summary>
	public static Data.Gen.MstCardSellPrice GetSellPrice(this Data.Gen.MstCardInfo info) {
		return MasterData.All<Data.Gen.MstCardSellPrice>(info.mci_card_type_id.ToString()).FirstOrDefault(x=> x.mcsp_rarity == info.mci_rarity);
	}
}
