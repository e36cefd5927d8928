using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using Data.Gen;

namespace Battle.Main
{
	/// <summary>
	/// 勝利時のリザルト演出. Once the battle has been ended on the server and its result stored in
	/// the scene's context, shows the experience screen and then the reward screen, each until the
	/// player has tapped through it.
	/// </summary>
	public class BattleResult
	{
		protected ExpResultScreen mExpResultScreen;
		protected RewardResultScreen mRewardResultScreen;
		protected BattleMainScene.TmpPlayerData mPrevPlayerData;

		/// <param name="prevPlayerData">プレイヤー情報の戦闘前の写し (BattleMainScene.UpdatePlayerStatus)</param>
		public BattleResult(ExpResultScreen expResultScreen, RewardResultScreen rewardResultScreen, BattleMainScene.TmpPlayerData prevPlayerData)
		{
			mExpResultScreen = expResultScreen;
			mRewardResultScreen = rewardResultScreen;
			mPrevPlayerData = prevPlayerData;
		}

		public IEnumerator StartPerformance()
		{
			var response = BattleMainScene.Instance.Context.EndBattleResult;

			// 経験値
			mExpResultScreen.Open(mPrevPlayerData);
			while (!mExpResultScreen.IsDone)
			{
				yield return null;
			}
			mExpResultScreen.Close();

			// 報酬. The icons of the dropped cards (by player card id) and items (by item id) are
			// loaded first.
			var cardIconPaths = response.result_drop_card_list.Values
				.ToDictionary(c => c.card_id, c => MasterData.Get<MstCardInfo>(c.mt_card_id.ToString()).GetIconPath());
			var itemIconPaths = response.result_drop_item_list.Values
				.Where(i => Const.REWARD_CATEGORY_ITEM == i.drop_item_category)
				.Select(i => i.drop_item_id)
				.Distinct()
				.ToDictionary(id => id, id => MasterData.Get<MstItem>(id.ToString()).GetIconPath());

			using (var loader = new AssetLoader())
			{
				loader.Add(cardIconPaths.Values);
				loader.Add(itemIconPaths.Values);
				loader.Load();
				while (!loader.isDone)
				{
					yield return null;
				}
				if (null != loader.error)
				{
					throw loader.error;
				}

				mRewardResultScreen.Open(
					mPrevPlayerData,
					cardIconPaths.ToDictionary(p => p.Key, p => loader.Get(p.Value) as Texture2D),
					itemIconPaths.ToDictionary(p => p.Key, p => loader.Get(p.Value) as Texture2D));
				while (!mRewardResultScreen.IsDone)
				{
					yield return null;
				}
			}
			mRewardResultScreen.Close();
		}
	}
}
