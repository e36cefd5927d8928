/*
 * Reacts to animation event messages from the enemy's animator, plays music and voices, answers
 * tutorial-progress questions, and wraps the battle web API calls as observables. Enemy movement
 * is split across two events that share fields: "MoveStart" computes the target position into
 * mMovePositionResult, and "MoveEnd" commits it to the save info and raises OnEnemyMove. The
 * static Call methods each start their request before returning its observable. CallGetTmpBattle
 * turns a temporary-battle response into a BeginBattle response by MsgPack pack/unpack round
 * trips, rebuilding the nested hash collections entry by entry.
 */
using UniRx;
using Battle;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleMainScene : MonoBehaviour, IScene, IScene<BattleMainSceneContext>
{
	/// <summary>
	/// Dispatches on the event name. Names not listed here are ignored.
	/// </summary>
	protected void EnemyAnimationEvent(GameObject go, string message)
	{
		Battle.Main.SaveInfos saveInfos  = mSaveInfos;

		switch (message)
		{
		case "MoveStart":
			{
				mGround.SetScrollSpeed(40f, true);
				mIsEnemyMoveScroll	= true;
				// Speed is the move distance divided by 1.75, so a distance of 7 gives a speed of
				// 4.
				mEnemyMoveSpeed = mDecreasedMoveDistance / 1.75f;
				// The cast truncates the current position before adding the distance, so 12.8 plus
				// 5 gives 17.
				mMovePositionResult		= (int)saveInfos.StageCurrentPostion + mDecreasedMoveDistance;
				mAnimStartTime	= Time.time;
				List<Battle.Main.PlayerStatus> players	= mFieldPlayers;
				// Clamps to the stage length, so with a length of 20 a result of 23 becomes 20.
				if (mMovePositionResult > mStageWayLength)
				{
					mMovePositionResult	= (int)mStageWayLength;
				}
				// The footstep sound depends on how many players are on the field. A count of 0 or
				// more than 5 plays nothing.
				if (players.Count == 1)
				{
					SoundManager.Play(SoundID.SE_0045, false, 2);
				}
				else if (2 <= players.Count && players.Count <= 4)
				{
					SoundManager.Play(SoundID.SE_0046, false, 2);
				}
				else if (players.Count == 5)
				{
					SoundManager.Play(SoundID.SE_0047, false, 2);
				}
				break;
			}
		case "MoveEnd":
			{
				mGround.SetScrollSpeed(0, true);
				mIsEnemyMoveScroll	= false;
				mFieldEnemy.MovePoint = 0;
				// The target is stored as-is unless the enemy-goal mask bit is set and the enemy
				// reached the end. In that case it stops one short, so a length of 20 stores 19.
				if ( (MaskFunction & Const.MASK_FUNCTION_ENEMY_GOAL) == 0 || mMovePositionResult < mStageWayLength)
				{
					saveInfos.StageCurrentPostion	= mMovePositionResult;
				}
				else
				{
					saveInfos.StageCurrentPostion	= mMovePositionResult - 1;
				}
				// Listeners are notified only after the new position has been saved.
				if (OnEnemyMove != null)
				{
					OnEnemyMove();
				}
				break;
			}
		case "SortieEnd":
			{
				mGround.SetScrollSpeed(0.0f, true);

				// ここで、敵ボイスを再生
				PlayVoice(mFieldEnemy.VoiceClip);
				// The round starts only once the sortie animation has finished.
				mGameState = GameState.ROUND_START;
				break;
			}
		case "Landing":
			{
				SoundManager.Play(SoundID.SE_0024, false, 2);
				break;
			}
		case "Dead":
			{
				int dropItemRank = mEnemyDropItemRank;
				// Ranks 1 to 4 map to trigger indices 0 to 3, so rank 3 fires
				// mItemDropAnimatorTrigger[2]. Any other rank shows no drop effect.
				if(1 <= dropItemRank && dropItemRank <= 4){
					dropItemRank--;
					ItemDropEffectAnimator.SetTrigger(mItemDropAnimatorTrigger[dropItemRank]);
					SoundManager.Play(SoundID.SE_0052, false, 2);
				}
				// The first enemy position icon is hidden on every death, whatever the drop rank.
				mEnemyPositionIcon[0].GetComponent<Battle.Main.EnemyPositionIcon>().GetComponent<UISprite>().enabled = false;
				break;
			}
		case "EndSlow":
			{
				// Restores the saved time scale only while the boss-death slow-down is active.
				// Clearing the flag makes a repeated "EndSlow" do nothing.
				if (mIsBossDeadSlow)
				{
					mIsBossDeadSlow		= false;
					Time.timeScale		= mTimeScale;
				}

				break;
			}
		case "AttackHit":
			{
				// The argument tells PlayerDamage whether the hit came from a running attack;
				// "RunAttackHit" passes true.
				PlayerDamage(false);
				break;
			}
		case "RunAttackHit":
			{
				PlayerDamage(true);
				break;
			}
		case "ChargeAttackStart":
			{
				if (mFieldEnemy != null)
				{
					// The cast throws if the enemy's controller is not an EnemyObject.
					Battle.Main.EnemyObject enemyObj   = (Battle.Main.EnemyObject)mFieldEnemy.Controller;
					enemyObj.PlayAttackStartSound();
				}
				break;
			}
		}
	}

	public void PlayVoice(AudioClip clip)
	{
		if (null != clip)
		{
			// A null clip is skipped rather than passed to the sound manager.
			SoundManager.Play(clip, true, 1);
		}
	}

	protected void PlayBgm()
	{
		BattleMainSceneContext.ContextResult contextResult  = mContextResult;
		Battle.Main.SaveInfos				saveInfos       = mSaveInfos;
		// Boss music plays only on a boss stage when the current enemy is the last one in
		// mEnemyStatusList. Otherwise the normal battle track plays.
		if( contextResult.StageInfo.IsBossStage && contextResult.StageInfo.IsBossStage && saveInfos.CurrentEnemyIndex == mEnemyStatusList.Count - 1)
		{
			SoundManager.Play(SoundID.BGM_0006, false, 2);
		}
		else
		{
			SoundManager.Play(SoundID.BGM_0005, false, 2);
		}
	}

	protected void StopBgm()
	{
		// Both tracks are stopped because either one may be the one playing.
		SoundManager.Stop(SoundID.BGM_0005);
		SoundManager.Stop(SoundID.BGM_0006);
	}

	protected void PlayVoiceRandom(params string[] key)
	{
		// Random.Range with int arguments excludes the upper bound, so the index stays within the
		// array.
		SoundManager.Play(key[UnityEngine.Random.Range(0, key.Length)], false, 2);
	}

	protected void PlayVoiceRandom(AudioClip[] clip)
	{
		// An empty clip array plays nothing.
		if (0 < clip.Length)
		{
			int no = UnityEngine.Random.Range(0, clip.Length);
			SoundManager.Play(clip[no], false, 2);
		}
	}

	/// <summary>
	/// Explicit IScene implementation that returns the MonoBehaviour's own game object.
	/// </summary>
	UnityEngine.GameObject IScene.gameObject { get { return this.gameObject; } }

	public static bool IsTutorialPrologueState()
	{
		TutorialFlag inProgressFlag = TutorialController.GetInProgressFlag();
		return inProgressFlag == TutorialFlag.PrologueQuest1 || inProgressFlag == TutorialFlag.PrologueQuest2;
	}

	public static bool IsTutorialEpilogueState()
	{
		TutorialFlag inProgressFlag = TutorialController.GetInProgressFlag();
		return inProgressFlag == TutorialFlag.EpilogueQuest1 || inProgressFlag == TutorialFlag.EpilogueQuest2;
	}

	/// <summary>
	/// チュートリアルのバトル終了後で始めて true
	/// </summary>
	public static bool IsPassedBattleTutorial()
	{
		// The flag is compared by its numeric value, so this check depends on the order of the
		// TutorialFlag values.
		ulong val = (ulong)TutorialController.GetInProgressFlag();
		return val > 15ul;
	}

	public static IObservable<WebAPI.Gen.BeginBattle.BeginBattleResponse> CallBeginBattle(
		int questId
		, int areaManagedId
		, int areaType
		, int defenseStatus
		, int partyId
		, int supporterId
		, Dictionary<int, int> itemList
		)
	{
		WebAPI.Gen.BeginBattle api = new WebAPI.Gen.BeginBattle(questId, areaManagedId, areaType, defenseStatus, partyId, supporterId, itemList);
		// The request is started before the observable is built, so it runs whether or not anyone
		// subscribes.
		api.Call();
		// The identity Select hands each response on unchanged, typed as BeginBattleResponse.
		return api.ToObservable().Select<WebAPI.Gen.BeginBattle.BeginBattleResponse, WebAPI.Gen.BeginBattle.BeginBattleResponse>(r => r);
	}
	public static IObservable<WebAPI.Gen.BeginBattle.BeginBattleResponse> CallGetTmpBattle()
	{
		WebAPI.Gen.GetTmpBattle api = new WebAPI.Gen.GetTmpBattle();
		api.Call();
		return api.ToObservable()
			.Select (r => {
				MsgPack.ObjectPacker packer	= new MsgPack.ObjectPacker();
				// Packing and then unpacking copies the temporary-battle result into a
				// BeginBattleResponse, matching its serialized fields.
				WebAPI.Gen.BeginBattle.BeginBattleResponse res	= packer.Unpack<WebAPI.Gen.BeginBattle.BeginBattleResponse>(packer.Pack(r));
				var enemyInfoHash	= new WebAPI.GenAPI<WebAPI.Gen.BeginBattle.BeginBattleResponse>.HashResponse<WebAPI.Gen.BeginBattle.BeginBattleResponse.EnemyInfo>();
				res.enemy_info	= enemyInfoHash;
				// Reads from api.result, not from the lambda argument r. Each enemy entry gets its
				// own round trip, and its attack and move-attack data are copied the same way.
				foreach (var enemyInfo in api.result.enemy_info)
				{
					var src	= enemyInfo.Value;
					WebAPI.Gen.BeginBattle.BeginBattleResponse.EnemyInfo dst	= packer.Unpack<WebAPI.Gen.BeginBattle.BeginBattleResponse.EnemyInfo>(packer.Pack(src));

					dst.attack_info	= new WebAPI.GenAPI<WebAPI.Gen.BeginBattle.BeginBattleResponse>.HashResponse<WebAPI.Gen.BeginBattle.BeginBattleResponse.AttackInfo>();
					foreach (var attackInfo in src.attack_info)
					{
						var subSrc	= attackInfo.Value;
						WebAPI.Gen.BeginBattle.BeginBattleResponse.AttackInfo subDst	= packer.Unpack<WebAPI.Gen.BeginBattle.BeginBattleResponse.AttackInfo>(packer.Pack(subSrc));
						dst.attack_info.Add(attackInfo.Key, subDst);
					}
					dst.move_attack_info	= packer.Unpack<WebAPI.Gen.BeginBattle.BeginBattleResponse.MoveAttackInfo>(packer.Pack(src.move_attack_info));

					enemyInfoHash.Add(enemyInfo.Key, dst);
				}

				foreach (var item in api.result.use_item_info)
				{
					WebAPI.Gen.BeginBattle.BeginBattleResponse.UseItemInfo dst	= packer.Unpack<WebAPI.Gen.BeginBattle.BeginBattleResponse.UseItemInfo>(packer.Pack(item.Value));
					// Assigning by key adds the item, or replaces an entry already present in the
					// unpacked response.
					res.use_item_info[item.Key] = dst;
				}

				// The effect list is rebuilt only when the stage has a field effect.
				if (res.stage_info.field_effect != null)
				{
					res.stage_info.field_effect.effect_list	= new WebAPI.GenAPI<WebAPI.Gen.BeginBattle.BeginBattleResponse>.HashResponse<WebAPI.Gen.BeginBattle.BeginBattleResponse.EffectList>();
					foreach (var effect in api.result.stage_info.field_effect.effect_list)
					{
						WebAPI.Gen.BeginBattle.BeginBattleResponse.EffectList dst	= packer.Unpack<WebAPI.Gen.BeginBattle.BeginBattleResponse.EffectList>(packer.Pack(effect.Value));
						res.stage_info.field_effect.effect_list.Add(effect.Key, dst);
					}
				}

				// The recovery time is copied directly from the API result instead of through the
				// packer.
				res.player_info.recovery_time	= api.result.player_info.recovery_time;

				return res;
			} );
	}



	// BATTLE TMP
	public class TmpPlayerData
	{
		public Data.Player.Status Status;
		public Dictionary<int, Data.Player.Party> Party;
		public Dictionary<int, Data.Player.Card> Card;
		public Dictionary<int, Data.Player.Item> Item;
	}

	public static IObservable<WebAPI.Gen.EndBattle.EndBattleResponse> CallEndBattle(int questId, int areaManagedId, int areaType, BattleMainSceneContext.ContextResult context)
	{
		Battle.Main.SaveInfos saveInfos = context.SaveInfos;

		// 倒した敵のIDリスト
		Dictionary<int, int> enemyDefeatList = new Dictionary<int, int>();
		// Defeated enemies are those before CurrentEnemyIndex, keyed from 1. An index of 3 sends
		// keys 1 to 3 with the ids of enemies 0 to 2.
		for (int i = 0;i < saveInfos.CurrentEnemyIndex;i++)
		{
			enemyDefeatList.Add(i + 1, context.EnemyStatusList[i].Id);
		}

		// The position is rounded to the nearest integer, and the elapsed time is Time.time minus
		// StartTime truncated to whole units. MemberId must hold at least five entries.
		WebAPI.Gen.EndBattle api = new WebAPI.Gen.EndBattle(	questId
															  , areaManagedId
															  , areaType
		                                                      , (int)System.Math.Round(saveInfos.StageCurrentPostion)
		                                                      , (int)(Time.time - saveInfos.StartTime)
		                                                      , saveInfos.MaxDamage
		                                                      , saveInfos.UseSummonPoints
		                                                      , saveInfos.SkillChainCount
		                                                      , 0
		                                                      , saveInfos.PartyId
		                                                      , saveInfos.MemberId[0]
		                                                      , saveInfos.MemberId[1]
		                                                      , saveInfos.MemberId[2]
		                                                      , saveInfos.MemberId[3]
		                                                      , saveInfos.MemberId[4]
		                                                      , enemyDefeatList
		);
		api.checkCrossDateLine	= false;
		api.Call();
		return api.ToObservable().Select<WebAPI.Gen.EndBattle.EndBattleResponse, WebAPI.Gen.EndBattle.EndBattleResponse>(r => r);
	}

	public static IObservable<WebAPI.Gen.RetireBattle.RetireBattleResponse> CallRetireBattle()
	{
		WebAPI.Gen.RetireBattle api = new WebAPI.Gen.RetireBattle();
		// Like the other Call methods, this starts the request and returns its response as an
		// observable.
		api.Call();
		return api.ToObservable().Select<WebAPI.Gen.RetireBattle.RetireBattleResponse, WebAPI.Gen.RetireBattle.RetireBattleResponse>(r => r);
	}

	public static IObservable<WebAPI.Gen.ExchangeStone.ExchangeStoneResponse> CallExchangeStone(int type, int count)
	{
		WebAPI.Gen.ExchangeStone api = new WebAPI.Gen.ExchangeStone(type, count);
		api.Call();
		return api.ToObservable().Select<WebAPI.Gen.ExchangeStone.ExchangeStoneResponse, WebAPI.Gen.ExchangeStone.ExchangeStoneResponse>(r => r);
	}
}
