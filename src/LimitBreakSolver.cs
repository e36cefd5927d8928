/*
 * Estimates one feed card's limit-break effect on a base card from master data: the rate row
 * matched by both rarities and the feed card type, and the cost row matched by the base card's
 * MaxLevel. Callers sum results over several feed cards.
 */
using Data.Gen;
using UnityEngine;
using System.Linq;

public static class LimitBreakSolver
{
	public class Result
	{
		public int probability;
		public int upCountMax;
		public int upCountMin;
		public int cost;
		public int skillUp;
	}

	public static Result MathProbability(Data.Player.Card baseCard, Data.Player.Card feedCard)
	{
		var result = new Result();

		// A null feed card gives an all-zero result.
		if (feedCard == null)
			return result;

		var baseInfo = baseCard.GetInfo();
		var feedInfo = feedCard.GetInfo();

		// 対象の基準テーブル
		var rate = MasterData.All<MstCardLimitBreakRate>().FirstOrDefault(
			(x) => x.mclbr_card_rarity == baseInfo.mci_rarity &&
			x.mclbr_material_card_rarity == feedInfo.mci_rarity &&
			x.mclbr_card_type_id == feedInfo.mci_card_type_id);

		var cost = MasterData.All<MstCardLimitBreakCost>(baseInfo.mci_rarity.ToString()).FirstOrDefault((x) => x.mclbc_level == baseCard.MaxLevel);

		// SLｖ成功率、LV最大アップ量（スキルアップは別で計算する）
		if (baseInfo.mci_attribute_id == feedInfo.mci_attribute_id)
		{
			result.probability = (int)rate.mclbr_same_attribute_rate;
			result.upCountMax = (int)rate.mclbr_same_level_rate;
		}
		else
		{
			result.probability = (int)rate.mclbr_diff_attribute_rate;
			result.upCountMax = (int)rate.mclbr_diff_level_rate;
		}

		// 最小アップ量
		if (result.probability < 100)
		{
			result.upCountMin = 0;
		}
		else
		{
			result.upCountMin = result.upCountMax;
		}

		// 必要G
		result.cost = (int)cost.mclbc_cost;

		// スキルアップ量
		if (baseInfo.Id == feedInfo.Id ||
		    feedInfo.mci_card_type_id == (uint)CardType.SUPPORT)
		{
			// Same card Id or any support feed card always adds one skill level.
			result.skillUp = 1; // スキルアップを確定で+1
		}

		return result;
	}
}
