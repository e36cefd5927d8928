/*
 * Runs the battle's phase steps: it spawns the field enemy and restores its saved status effects,
 * moves to the next enemy or to a win, fires the support skill, raises the summon level and
 * refreshes derived values such as unison rank and move-point loss. It also rebuilds the player
 * status after a battle ends and plays the round, continue and boss logos. Most methods read and
 * change shared scene state: the save data in mSaveInfos, the enemy icon list, mGameState and
 * flags such as mIsExecEnemyMove and mIsDrawEffect. SetupDisplayObjects has to run first, because
 * it fills the object references the other methods use. DrawLogoEffect works across two calls: one
 * call starts an effect and a later call finishes it.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UniRx;

public partial class BattleMainScene : MonoBehaviour, IScene, IScene<BattleMainSceneContext>
{
	//note: Pattern
	#region // Pattern
	protected void CreateFieldEnemyObject( Battle.Main.EnemyStatus status, bool isLoseScreen = false )
	{
		// The enemy prefab is placed under the standing-position object. The attribute effect uses
		// the large prefab when Race is nonzero and the small one when Race is zero.
		var go = NGUITools.AddChild( mEnemyStandingPositionObject, status.SDCharPrefab );
		var ctrl = go.AddComponent<Battle.Main.EnemyObject>();
		var goAttri = NGUITools.AddChild( FxAttributeEffectRoot.gameObject, ( ( status.Race != 0) ? ( FxEnemyAttributeLarge ) : ( FxEnemyAttributeSmall ) ) );
		
		// Resets the local offset so the enemy sits exactly on the standing point.
		go.transform.localPosition = Vector3.zero;
		NGUITools.SetChildLayer( go.transform, LayerMask.NameToLayer( "BattleMiddle" ) );
		// Sets the starting state in priority order: the lose screen gives WAIT, otherwise a
		// reverse move gives MOVE_REVERSE, otherwise SORTIE. On the lose screen, mIsMovingReverse
		// is ignored.
		if( isLoseScreen ){
			ctrl.StartListening( mSaveInfos.CurrentEnemyIndex, ctrl, Battle.Main.EnemyObject.BattleStatus.WAIT );
		}
		else if( mIsMovingReverse ){
			ctrl.StartListening( mSaveInfos.CurrentEnemyIndex, ctrl, Battle.Main.EnemyObject.BattleStatus.MOVE_REVERSE );
		}
		else{
			ctrl.StartListening( mSaveInfos.CurrentEnemyIndex, ctrl, Battle.Main.EnemyObject.BattleStatus.SORTIE );
		}
		NGUITools.SetChildLayer( goAttri.transform, LayerMask.NameToLayer( "BattleBehind" ) );
		goAttri.SetActive( true );
		// The animator is stored on the status so other code can drive this enemy's attribute
		// effect.
		status.AttributeAnimator = goAttri.GetComponent<Animator>();

		// The dispatcher is optional. Without it, animation events from this prefab never reach
		// EnemyAnimationEvent.
		Battle.AnimationEventDispather eventDispatcher = go.GetComponent<Battle.AnimationEventDispather>();
		if( null != eventDispatcher ){
			eventDispatcher.SetCallback( gameObject, EnemyAnimationEvent );
		}
		
		// Restores the saved status effects onto the new enemy. A null flag array skips restoring
		// entirely. The loop bound comes from StatusEffectState, so every parallel array must be
		// at least that long. Each flag is cleared once its effect is used, so a later call does
		// not add the same effect twice.
		var param = mSaveInfos;
		if( param.StatusEffectFlag != null ){
			for( int j = 0; j < param.StatusEffectState.Length; ++j ){
				if( param.StatusEffectFlag[ j ] ){
					Battle.StatusEffect addEffect = mStatusEffectManager.GetNextInstance();
					addEffect.Set( ctrl.gameObject, param.StatusEffectState[ j ], param.StatusEffectTimeLength[ j ], param.StatusEffectParam[ j ], param.StatusEffectType[ j ] );
					addEffect.Id = param.StatusEffectId[ j ];
					addEffect.StartTime = param.StatusEffectStartTime[ j ];
					addEffect.IsInitialized = param.StatusEffectIsInitialized[ j ];
					addEffect.IsComplete = param.StatusEffectIsComplete[ j ];
					ctrl.StatusEffectList.Add( addEffect );
					param.StatusEffectFlag[ j ] = false;
				}
			}
		}
	}
	
	protected void ExecEnemyMove()
	{
		var status = mFieldEnemy;
		// The move flag is cleared when the enemy is dead or its attack is locked, and the move
		// ends there without reaching the attack check below.
		if( status.Hp <= 0.0f ){
			mIsExecEnemyMove = false;
			return;
		}
		
		var ctrl = status.Controller.GetComponent<Battle.Main.EnemyObject>();
		var isLockAttack = ctrl.IsLockAttack;
		if( isLockAttack ){
			mIsExecEnemyMove = false;
			return;
		}
		
		// The attack starts only when no skill, chain, shuffle or rotation is running and both
		// sides are waiting. If any check fails, mIsExecEnemyMove stays true and the move is tried
		// again on a later call.
		if( !IsSpecialSkillAttackSection &&
		    !mIsExecSupporterSkill &&
		    !mIsSupporterSkillInvoking &&
		    !mIsExecSkillChain &&
		    !mIsSkillChainAttacking &&
		    !mIsShuffling &&
		    mIsEnemyStateWait && mIsPlayersStateAllWait &&
		    !mIsRotating ){
			
			ChargeGaugeAnimator.SetTrigger( "Full" );
		    status.Controller.FourceChangeState( ( int ) Battle.Main.EnemyObject.BattleStatus.MOVE_ATTACK );
			SetEnemyJumpState( true );
			// Clearing the flag here means one request produces exactly one MOVE_ATTACK.
			mIsExecEnemyMove = false;
		}
	}
	
	protected void SetSortieEnemy()
	{
		var param = mSaveInfos;
		// When an enemy is still left, this branch either starts a reverse move or enters
		// ENEMY_SORTIE. When none is left, the else branch stops the BGM and sets WIN.
		if( param.CurrentEnemyIndex < mEnemyStatusList.Count ){
			// 敵の立ち止まる距離に到達して、現在距離があわない時は立ち止まる
			if( mCharacterLowestDistance < param.StageCurrentPostion &&
			    param.StageCurrentPostion - mEnemyStatusList[ param.CurrentEnemyIndex ].CurrentPosition > mCharacterLowestDistance ){
				
				// Example: lowest distance 10, stage position 50 and enemy position 30. Since 50 >
				// 10 and 50 − 30 = 20 > 10, the players reverse and the ground scrolls. mGameState
				// is not changed in this case, and mIsMovingReverse makes CreateFieldEnemyObject
				// start the enemy in MOVE_REVERSE.
				mFieldPlayers.ForEach( p => {
					p.Controller.FourceChangeState( ( int ) Battle.Main.PlayerObject.BattleStatus.MOVE_REVERSE_START );
				});
				mGround.SetScrollSpeed( 1.0f, false );
				mIsMovingReverse = true;
				
				mPlayerPositionIcon.IsMoveReverse = true;
			}
			else{
				mGameState = GameState.ENEMY_SORTIE;
			}
			
			// The head of the icon list is the current enemy. When it is the only icon, it is
			// removed and the stage position is reset to 0 if it is past the lowest distance.
			if( mEnemyPositionIcon.Count == 1 ){
				var eCtrl0 = mEnemyPositionIcon[ 0 ].GetComponent<Battle.Main.EnemyPositionIcon>();
				eCtrl0.OnDestroy();
				mEnemyPositionIcon.RemoveAt( 0 );
				
				if( mCharacterLowestDistance < param.StageCurrentPostion ){
					param.StageCurrentPostion = 0.0f;
				}
			}
			else if( 1 < mEnemyPositionIcon.Count ){
				// ボス排出時はCurrentPositionが負なので、補正する
				if( mCharacterLowestDistance < EnemyStatusList[ mEnemyPositionIcon[ 0 ].GetComponent<Battle.Main.EnemyPositionIcon>().EnemyId ].CurrentPosition -
				    EnemyStatusList[ mEnemyPositionIcon[ 1 ].GetComponent<Battle.Main.EnemyPositionIcon>().EnemyId ].CurrentPosition ){
					// Example: with the first two icon enemies at 100 and 40 and a lowest distance
					// of 10, the gap 60 > 10 sets the stage position to 40. A next position of −5
					// is clamped to 0.
					param.StageCurrentPostion = EnemyStatusList[ mEnemyPositionIcon[ 1 ].GetComponent<Battle.Main.EnemyPositionIcon>().EnemyId ].CurrentPosition;
					if( param.StageCurrentPostion < 0.0f ){
						param.StageCurrentPostion = 0.0f;
					}
				}
				
				// Drops the head icon and marks the next icon as first. The shift loop followed by
				// removing the last slot has the same effect on the list as removing index 0.
				var eCtrl0 = mEnemyPositionIcon[ 0 ].GetComponent<Battle.Main.EnemyPositionIcon>();
				eCtrl0.OnDestroy();
				var eCtrl1 = mEnemyPositionIcon[ 1 ].GetComponent<Battle.Main.EnemyPositionIcon>();
				eCtrl1.IsFirstEnemy = true;
				for( int j = 0; j < mEnemyPositionIcon.Count - 1; ++j ){
					mEnemyPositionIcon[ j ] = mEnemyPositionIcon[ j + 1 ];
				}
				mEnemyPositionIcon.RemoveAt( mEnemyPositionIcon.Count - 1 );
			}
		}
		else{
			if( mEnemyPositionIcon.Count == 1 ){
				var eCtrl0 = mEnemyPositionIcon[ 0 ].GetComponent<Battle.Main.EnemyPositionIcon>();
				eCtrl0.OnDestroy();
				mEnemyPositionIcon.RemoveAt( 0 );
			}
			StopBgm();
			mGameState = GameState.WIN;
		}
	}
	
	protected void CreateEnemyIcon( bool isFirstEnemy, int enemyId )
	{
		// Icons are appended in creation order, which SetSortieEnemy relies on when it treats
		// index 0 as the current enemy. Passing false to SetParent keeps the local layout rather
		// than the world position.
		var go = NGUITools.AddChild( RestGaugeTransform.gameObject, EnemyPositionIconPrefab );
		NGUITools.SetChildLayer( go.transform, LayerMask.NameToLayer( "BattleFront" ) );
		mEnemyPositionIcon.Add( go );
		mEnemyPositionIcon.Last().transform.SetParent( RestGaugeTransform.transform, false );
		var eCtrl = mEnemyPositionIcon.Last().GetComponent<Battle.Main.EnemyPositionIcon>();
		eCtrl.IsFirstEnemy = isFirstEnemy;
		// Only the last enemy index of a boss stage gets the boss icon.
		if( mContextResult.StageInfo.IsBossStage &&
			enemyId == ( mEnemyStatusList.Count - 1 ) ){ // ボスなら
			eCtrl.IsBoss = true;
		}
		eCtrl.EnemyId = enemyId;
		eCtrl.StartListening();
	}
	
	protected void DeleteAllEnemyIcon()
	{
		// Each icon controller's OnDestroy is called before the list is emptied. Afterwards
		// SetSortieEnemy sees zero icons and skips all icon handling.
		mEnemyPositionIcon.ForEach( i => {
			var eCtrl = i.GetComponent<Battle.Main.EnemyPositionIcon>();
			eCtrl.OnDestroy();
		} );
		mEnemyPositionIcon.Clear();
	}
	
	protected void RequestSupportSkill()
	{
		// When the guards fail, nothing happens and no sound plays, unlike the rejected path of
		// LevelUpSummonPower.
		if( !IsJumpingEnemy &&
		   !mIsBlockUI &&
		   !IsLockAction ){
			
			var status = mContextResult.SupporterStatus;
			
			// アニメションで発動する
			status.SkillCutinAnimator.SetTrigger( string.Format( "Cutin{0}", status.SpecialSkill.Level ) );
			// The trigger name is built from the skill level, so level 3 fires "Cutin3". The start
			// time is recorded in mAnimStartTime.
			mAnimStartTime = Time.time;
			
			// SE
			SoundManager.Play( SoundID.SE_0032, false, 2 );
			// SE_0032 always plays. Levels 1 to 4 add their own sound, and any other level gets
			// only the base sound.
			if( status.SpecialSkill.Level == 1 ){
				SoundManager.Play( SoundID.SE_0033, false, 2 );
			}
			else if( status.SpecialSkill.Level == 2 ){
				SoundManager.Play( SoundID.SE_0034, false, 2 );
			}
			else if( status.SpecialSkill.Level == 3 ){
				SoundManager.Play( SoundID.SE_0035, false, 2 );
			}
			else if( status.SpecialSkill.Level == 4 ){
				SoundManager.Play( SoundID.SE_0036, false, 2 );
			}
			
			// Voice
			PlayVoice( status.VoiceSpecialSkillClip );
			
			// ExecEnemyMove checks this flag, so the enemy attack is held back while it is set.
			mIsExecSupporterSkill = true;
		}
	}
	#endregion
	
	//note: Summon
	#region // Summon
	public bool LevelUpSummonPower()
	{
		var param = mSaveInfos;
		
		// Returns true only when the points were spent and the level rose. Any rejection plays
		// SE_0007 and returns false without spending anything.
		if(		!mIsBlockUI
		    && mNextSummonCost <= param.SummonPoints
			&& Instance.GameStatus == GameState.ON_GAME
			&& !IsLockAction
			&& !IsJumpingEnemy ){
			
			int level = param.SummonLevel;
			int maxLevel = mMstSummonLevel.Length;
			
			// チェック
			if( (level + 1) <= maxLevel ){
				// Example: level 2, maximum 5, cost 30 and 50 points. Points drop to 20, used
				// points rise by 30, and the level becomes 3. UpdateSummonParams(3) then reads row
				// 2 and sets the next cost.
				param.SummonPoints -= mNextSummonCost;
				param.UseSummonPoints += mNextSummonCost;
				++level;
				param.SummonLevel = level;
				
				// 変化量を反映
				UpdateSummonParams( level );
				
				SoundManager.Play( SoundID.SE_0038, false, 2 );
				return true;
			}
			else{
				SoundManager.Play( SoundID.SE_0007, false, 2 );
			}
		}
		else{
			SoundManager.Play( SoundID.SE_0007, false, 2 );
		}
		
		return false;
	}
	#endregion
	
	//note: バトル終了したプレイヤーのステータスを更新
	#region // バトル終了したプレイヤーのステータスを更新
	public static TmpPlayerData UpdatePlayerStatus( WebAPI.Gen.EndBattle.EndBattleResponse response )
	{
		// The returned value is a snapshot of the data before the battle, built from new objects
		// field by field. PlayerData itself is then changed in place from the response.
		TmpPlayerData result = new TmpPlayerData() ;
		
		//note: 更新前のデータバックアップ
		Data.Player.Status status = PlayerData.Status ;
		Data.Player.Status tmpStatus = new Data.Player.Status();
		tmpStatus.Level  = status.Level ;
		tmpStatus.Exp  = status.Exp;
		tmpStatus.CardExp  = status.CardExp;
		tmpStatus.Grade = status.Grade ;
		tmpStatus.GradePoint = status.GradePoint ;
		tmpStatus.Stones = status.Stones ;
		tmpStatus.Gold = status.Gold ;
		tmpStatus.Medal = status.Medal ;
		tmpStatus.AP = status.AP;
		tmpStatus.MaxAP = status.MaxAP;
		tmpStatus.PartyCost = status.PartyCost ;
		
		Dictionary<int,Data.Player.Party> party = PlayerData.Party;
		Dictionary<int,Data.Player.Party> tmpParty = new Dictionary<int, Data.Player.Party>();
		foreach(KeyValuePair<int,Data.Player.Party> pair in party)
		{
			Data.Player.Party dataTmp = pair.Value;
			var dataTmp2 = new Data.Player.Party();
			dataTmp2.Id = dataTmp.Id;
			dataTmp2.Name = dataTmp.Name;
			dataTmp2.SelectFlag = dataTmp.SelectFlag;
			dataTmp2.Leader = dataTmp.Leader;
			dataTmp2.Member1 = dataTmp.Member1;
			dataTmp2.Member2 = dataTmp.Member2;
			dataTmp2.Member3 = dataTmp.Member3;
			dataTmp2.Member4 = dataTmp.Member4;
			tmpParty.Add( pair.Key, dataTmp2 );
		}
		
		Dictionary<int,Data.Player.Card> cards = PlayerData.Card;
		Dictionary<int,Data.Player.Card> tmpCards = new Dictionary<int, Data.Player.Card>();
		foreach(KeyValuePair<int,Data.Player.Card> pair in cards)
		{
			// Only Id, CardId, Level, MaxLevel, Exp and SkillLevel go into the card snapshot.
			Data.Player.Card dataTmp = pair.Value;
			var dataTmp2 = new Data.Player.Card();
			dataTmp2.Id = dataTmp.Id;
			dataTmp2.CardId = dataTmp.CardId;
			dataTmp2.Level = dataTmp.Level;
			dataTmp2.MaxLevel = dataTmp.MaxLevel;
			dataTmp2.Exp = dataTmp.Exp;
			dataTmp2.SkillLevel = dataTmp.SkillLevel;
			tmpCards.Add( pair.Key, dataTmp2 );
		}
		
		Dictionary<int,Data.Player.Item> items = PlayerData.Item;
		Dictionary<int,Data.Player.Item> tmpItems = new Dictionary<int, Data.Player.Item>();
		foreach(KeyValuePair<int,Data.Player.Item> pair in items)
		{
			Data.Player.Item dataTmp = pair.Value;
			var dataTmp2 = new Data.Player.Item();
			dataTmp2.Id = dataTmp.Id;
			dataTmp2.Count = dataTmp.Count;
			tmpItems.Add( pair.Key, dataTmp2 );
		}
		
		result.Status = tmpStatus ;
		result.Party = tmpParty ;
		result.Card = tmpCards ;
		result.Item = tmpItems ;
		
		//note: バトル終了リクエストのレスポンスメッセージから更新
		// プレイヤーの獲得ステータスを取得
		var resultPlayerInfo = response.result_player_info;
		var levelUpInfo = resultPlayerInfo.level_up_info;
		// プレイヤーの獲得ステータスからプレイヤーステータスを構築
		var playerStatus = PlayerData.Status;
		// レベルなどの取得
		playerStatus.Exp = resultPlayerInfo.total_exp;
		playerStatus.Gold = resultPlayerInfo.total_gold;
		playerStatus.CardExp = resultPlayerInfo.total_card_exp;
		// Level, party cost, AP and recovery time change only when the response carries level-up
		// data.
		if( levelUpInfo != null ){
			playerStatus.Level = levelUpInfo.new_level;
			playerStatus.PartyCost = levelUpInfo.new_party_cost ;
			playerStatus.MaxAP = levelUpInfo.new_max_ap;
			playerStatus.AP = levelUpInfo.new_ap;
			playerStatus.RecoveryTime = levelUpInfo.recovery_time;
			
			NotificationManager.SetPlayerRankTag( playerStatus.Level );
		}
		// 昇格ポイント
		playerStatus.GradePoint = resultPlayerInfo.total_grade_point ;
		// 昇格
		if( resultPlayerInfo.grade_level_up_info != null ){
			playerStatus.Grade = resultPlayerInfo.grade_level_up_info.new_grade_id;
		}
		
		// ペットの経験値を反映
		var resultPartyInfo = response.result_party_info ;
		var partyInfos = resultPartyInfo.party_info ;
		var plCards = PlayerData.Card ;
		foreach( var p in partyInfos ){
			// Party keys are strings parsed to card ids. A non-numeric key makes int.Parse throw,
			// and an id not in PlayerData.Card makes the dictionary indexer throw.
			var card = plCards[ int.Parse(p.Key) ];
			card.Exp = p.Value.total_exp;
			card.Level = p.Value.level;
		}
		
		// ドロップしたカードを情報に追加
		var resultDropCardList = response.result_drop_card_list;
		// Dropped cards are added marked as new, and any nonzero protect_flag marks them
		// protected. Dictionary.Add throws if the card id is already present.
		foreach( var d in resultDropCardList ){
			var card = new Data.Player.Card(); 
			card.Id = d.Value.card_id;
			card.CardId = d.Value.mt_card_id.ToString();
			card.Exp = d.Value.exp;
			card.Level = d.Value.level;
			card.MaxLevel = d.Value.max_level;
			card.SkillLevel = d.Value.special_skill_level;
			card.Protected = ( 0 == d.Value.protect_flag ) ? ( false ) : ( true );
			card.NewFlag = true;
			plCards.Add( d.Value.card_id, card );
		}
		
		// サポートしたサーバントのカード経験値を加算
		var resultSupportInfo = response.result_support_info;
		// The support result replaces CardExp only when support_point is positive. Otherwise the
		// total from result_player_info stays.
		if( 0 < resultSupportInfo.support_point ){
			playerStatus.CardExp = resultSupportInfo.total_card_exp;
		}
		
		return result ;
	}
	#endregion
	
	//note: Summonパラメータを更新
	#region // Summonパラメータを更新
	protected void UpdateSummonParams( int level )
	{
		// level is 1-based, so it must lie between 1 and mMstSummonLevel.Length.
		var data = mMstSummonLevel[ level - 1 ];
		mNextSummonCost = ( int )data.mbbl_cost;
		mSummonCostUpRate = ( int )data.mbbl_rate;
		mMaxSummonPoints = ( int )data.mbbl_max_bonds;
	}
	#endregion
	
	//note: Unisonパラメータを更新
	#region // Unisonパラメータを更新
	public void UpdateUnisonParams()
	{
		var masterUnisonRank = MasterData.All<Data.Gen.MstBattleUnisonRank>().ToList();
		// The summed Unison of all field players picks the rank. With no players, the sum is 0.
		int unisonPower = mFieldPlayers == null ? 0 : mFieldPlayers.Select( player => player.Unison ).Sum();
		int max = 0;
		mUnisonRankName = string.Empty;
		mUnisonCountUpRate = 0;
		// Each rank that passes the filter overwrites the name and rate and raises max. Example
		// with needs of 0, 50 and 100 in that order and a power of 70: 0 passes, 50 passes, 100
		// fails, so the rank needing 50 wins. With no passing rank, the name stays empty and the
		// rate stays 0.
		masterUnisonRank.ToObservable().Where( unisonRank => unisonRank.mbur_need_point <= unisonPower && max <= unisonRank.mbur_need_point ).Subscribe( unisonRank => {
			mUnisonRankName = unisonRank.mbur_name;
			mUnisonCountUpRate = ( int )unisonRank.mbur_rate;
			max = ( int )unisonRank.mbur_need_point;
		} );
	}
	#endregion
	
	//note: Move残数計算
	#region // Move残数計算
	protected void UpdateMovePointDecrease()
	{
		// Sums the loss over the non-null field slots.
		mMovePointDecreaseValue = 0;
		Battle.Main.PlayerStatus[] fieldInfo = mFieldInfo;
		fieldInfo.Where( c => null != c ).ToList().ForEach( p => {
			int match = p.MatchResist;
			// Each RESIST_UP leader-skill effect multiplies the match resistance and truncates the
			// result. Example: 10 × 1.5 gives 15.
			for( int j = 0; j < p.IsAffectedLeaderSkill.Length; ++j ){
				if( p.IsAffectedLeaderSkill[ j ] ){
					if( mLeaderSkill.Effect[ j ] == ( int )Battle.Const.LeaderSkillEffect.RESIST_UP ){
						match = ( int )( match * mLeaderSkill.EffectParam[ j ] );
					}
				}
			}
			// The boosted match resistance is used only when the character's MatchPosition entry
			// for its PositionId equals 1. Otherwise NormalResist is added.
			mMovePointDecreaseValue += ( p.MatchPosition[ p.PositionId ] != 1 ) ? ( p.NormalResist ) : ( match );
		});
	}
	#endregion
	
	//note: Colliderの切り替え
	#region // Colliderの切り替え
	public void EnebleSkillChainButtonMask()
	{
		// After masking, only bit 13 of mMaskUI matters. Example: 0x2000 has bit 13 set, so
		// collider 13 is disabled.
		uint equation = ( ( mMaskUI >> 13 ) & 0x3F );
		var cols = Colliders;
		cols[ 13 ].enabled = ( 0 == ( equation & 0x01 ) );
	}
	
	public void EnebleSupportButtonMask()
	{
		// Bit 14 of mMaskUI controls collider 14 in the same way.
		uint equation = ( ( mMaskUI >> 14 ) & 0x3F );
		var cols = Colliders;
		cols[ 14 ].enabled = ( 0 == ( equation & 0x01 ) );
	}
	
	public void EnebleSummonRankButtonMask()
	{
		// Bit 12 of mMaskUI controls collider 12 in the same way.
		uint equation = ( ( mMaskUI >> 12 ) & 0x3F );
		var cols = Colliders;
		cols[ 12 ].enabled = ( 0 == ( equation & 0x01 ) );
	}
	
	public void EnebleCircleUiMask()
	{
		// Bits 1 to 6 map to colliders 1 to 6: the loop tests the low bit, then shifts. Example:
		// 0x06 sets bits 1 and 2, so colliders 1 and 2 are disabled and 3 to 6 are enabled.
		uint equation = ( ( mMaskUI >> 1 ) & 0x3F );
		var cols = Colliders;
		for( int i = 1; i < 7; ++i ){
			cols[ i ].enabled = ( 0 == ( equation & 0x01 ) );
			equation >>= 1;
		}
	}
	#endregion
	
	//note: UnisonCircle表示の更新
	#region // UnisonCircle表示の更新
	public void UpdateCharacterInfoPanel()
	{
		//note: InfoPanelの連結解除
		var infoPanelList = mCharacterInfoPanelList;
		// The old panels stop listening before the list is cleared. Clear empties the same list
		// object that mCharacterInfoPanelList still points to.
		infoPanelList.ForEach( p => p.StopListening() );
		infoPanelList.Clear();
		
		//note: InfoPanelリストの取得/ソート
		var infoPanels = UnityEngine.Object.FindObjectsOfType<Battle.Main.CharacterInfoPanel>();
		// Sorts the panels by ascending Id.
		System.Array.Sort( infoPanels, ( a, b ) => System.Math.Sign( a.Id - b.Id ) );
		var infoPanelList2 = mCharacterInfoPanelList = infoPanels.ToList();
		
		//note: 検索マスクの生成
		for( int i = 0; i < infoPanelList2.Count; ++i ){
			// Each panel's collider goes into slot Id + 7, so panel 0 uses collider 7. This
			// happens before listening restarts.
			Colliders[ infoPanelList2[ i ].Id + 7 ] = infoPanelList2[ i ].gameObject.GetComponent<Collider>();
		}
		
		//note: InfoPanelの連結
		infoPanelList = mCharacterInfoPanelList;
		infoPanelList.ForEach( p => p.StartListening() );
	}
	
	/// <summary>
	/// Every reference filled here is read by other methods, so this method must run first.
	/// FindObjectOfType returns null when no active object matches, and the member access that
	/// follows would then throw.
	/// </summary>
	protected void SetupDisplayObjects()
	{
		// 配置物設定
		mCircleObject = GameObject.FindObjectOfType<Battle.Main.Circle>();
		mEnemyStandingPositionObject = GameObject.FindObjectOfType<Battle.Main.EnemyStandingPositionObject>().gameObject;
		
		// プレイヤー、サポーター立ち位置設定
		UpdateCharacterInfoPanel();
		mGroundAnimator = GameObject.FindObjectOfType<Battle.Main.Ground>().Animator;
		mGround = GameObject.FindObjectOfType<Battle.Main.Ground>();
		
		// メニュー関連設定
		mMenuScreen = GameObject.FindObjectOfType<Battle.Main.MenuScreen>();
		mContinueScreen = GameObject.FindObjectOfType<Battle.Main.ContinueScreen>();
		mQuestResultScreen = GameObject.FindObjectOfType<Battle.Main.ExpResultScreen>();
		mQuestRewardScreen = GameObject.FindObjectOfType<Battle.Main.RewardResultScreen>();
		mBattleRewardScreen = GameObject.FindObjectOfType<Battle.Main.BattleRewardScreen>();
		// The screens are hidden only after they are found, because FindObjectOfType does not
		// return inactive objects.
		mMenuScreen.gameObject.SetActive( false );
		mContinueScreen.gameObject.SetActive( false );
		mQuestResultScreen.gameObject.SetActive( false );
		mQuestRewardScreen.gameObject.SetActive( false );
		mBattleRewardScreen.gameObject.SetActive( false );
		
		// ユニゾンカットイン
		mUnionCutin = GameObject.FindObjectOfType<Battle.UnisonCutin>();
		mUnionCutin.SetAnimationEventCallback( UnisonCutinAnimationEvent );
		
		//note: チュートリアルプレイヤー
		mTutorialPlayer = GameObject.FindObjectOfType<Battle.Main.TutorialPlayer>();
		
		//note: エンブレムゲージ
		GameObject.FindObjectOfType<Battle.Main.SummonPoints>().StartListening().AddTo( mEventResources );
		
		//note: スキルチェーンボタン
		GameObject.FindObjectOfType<Battle.Main.SkillChainButton>().StartListening().AddTo( mEventResources );
		
		//note: EnemyInfoパネル
		GameObject.FindObjectOfType<Battle.Main.EnemyInfoPanel>().StartListening().AddTo( mEventResources );
		
		//note: WayInfoパネル
		GameObject.FindObjectOfType<Battle.Main.WayInfoPanel>().StartListening().AddTo( mEventResources );
		
		//note: ChargeGauge
		GameObject.FindObjectOfType<Battle.Main.ChargeGauge>().StartListening().AddTo( mEventResources );
		
		//note: Ground
		GameObject.FindObjectOfType<Battle.Main.Ground>().StartListening().AddTo( mEventResources );
		
		//note: SummonLevelButton 召喚レベルUI
		mSummonRankButton = GameObject.FindObjectOfType<Battle.Main.SummonRankButton>();
		mSummonRankButton.StartListening().AddTo( mEventResources );
		
		//note: FieldEffectInfoDisplay
		mFieldEffectInfoDisplay = GameObject.FindObjectOfType<Battle.Main.FieldEffectInfoDisplay>();
		mFieldEffectInfoDisplay.StartListening().AddTo( mEventResources );
		
		//note: SupporterSkillButton
		mSupporterButton = GameObject.FindObjectOfType<Battle.Main.SupportButton>();
		mSupporterButton.StartListening( mContextResult.SupporterStatus ).AddTo( mEventResources );
		
		//note: バトルUIの更新
		mCommonHeader = GameObject.FindObjectOfType<Header>();
		mCommonHeader.gameObject.SetActive(false);
		mCommonFooter = GameObject.FindObjectOfType<Footer>();
		mCommonFooter.gameObject.SetActive(false);
	}
	#endregion
	
	#region // Logo
	protected void DrawLogoEffect()
	{
		// This value holds Time.time. When mIsDrawEffect is false, this call starts the effect for
		// the current state. When it is true, the call finishes the effect once enough time has
		// passed.
		var deltaTime = Time.time;
		if( !mIsDrawEffect ){
			if( mGameState == GameState.ROUND_START ){
				var param = mSaveInfos;
				// The round number is shown 1-based: index 0 appears as round 1 of the total enemy
				// count.
				RoundNumber.SetRoundNumber( mEnemyStatusList.Count(), ( param.CurrentEnemyIndex + 1 ) );
				ScreenEffectAnimator.SetTrigger( "RoundStart" );
				
				// SE
				SoundManager.Play( SoundID.SE_0019, false, 2 );
				PlayBgm();
			}
			else if( mGameState == GameState.CONTINUE ){
				LockMenuButton();
				ScreenEffectAnimator.SetTrigger( "Continue" );
				SoundManager.Play( SoundID.SE_0019, false, 2 );
				PlayVoiceRandom( new string[]{ SystemVoiceID.v_001_004_003, SystemVoiceID.v_007_004_004, SystemVoiceID.v_005_004_003 } );
				PlayBgm();
			}
			else if( mGameState == GameState.BOSS_SORTIE ){
				ScreenEffectAnimator.SetTrigger( "BattleAlert" );
				SoundManager.Play( SoundID.SE_0020, false, 2 );
				PlayBgm();
			}
			// The start time is recorded and the enemy's animation stays locked while the effect
			// plays.
			mIsDrawEffect = true;
			mAnimStartTime = deltaTime;
			if( mFieldEnemy != null ){
				mFieldEnemy.Controller.GetComponent<Battle.Main.EnemyObject>().LockAnimation = true;
			}
		}
		else{
			// The wait is 3.00 s for ROUND_START, 2.50 s for CONTINUE and 3.05 s for BOSS_SORTIE.
			// Any other state waits 0. Example: a round start at 10.0 s finishes once Time.time
			// exceeds 13.0 s.
			float offsetTime = 0.0f;
			if( mGameState == GameState.ROUND_START ){
				offsetTime = 3.00f;
			}
			else if( mGameState == GameState.CONTINUE ){
				offsetTime = 2.50f;
			}
			else if( mGameState == GameState.BOSS_SORTIE ){
				offsetTime = 3.05f;
			}
			
			if( ( deltaTime - mAnimStartTime ) > offsetTime ){
				// SetSortieEnemy may change mGameState. If it sets ENEMY_SORTIE, the check below
				// leaves that state in place.
				if( mGameState == GameState.BOSS_SORTIE ){
					SetSortieEnemy();
				}
				mMoveAttackTimer = 0.0f;
				mIsExecEnemyMove = false;
				mIsDrawEffect = false;
				if( mFieldEnemy != null ){
					mFieldEnemy.Controller.GetComponent<Battle.Main.EnemyObject>().LockAnimation = false;
				}
				
				if( mGameState != GameState.ENEMY_SORTIE ){
					var flag = TutorialController.GetInProgressFlag();
					// During the BattleQuest1 and BattleQuest2 tutorial steps, the UI mask is
					// kept. Otherwise every mask bit is cleared before play resumes in ON_GAME
					// with the UI unblocked.
					if( flag == TutorialFlag.BattleQuest1 ){
						;
					}
					else if( flag == TutorialFlag.BattleQuest2 ){
						;
					}
					else{
						MaskUI = 0;
					}
					mGameState = GameState.ON_GAME;
					IsBlockUI = false;
				}
			}
		}
	}
	#endregion
}
