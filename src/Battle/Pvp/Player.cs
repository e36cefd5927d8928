/*
 * Player-side character for PvP battles. It mirrors Opponent: it marks itself as the player and
 * answers each side-dependent hook with the player party, the player's battle info, the player
 * direction table and the player standing positions. Its opposing party and target list come from
 * the opponent side. During Setup it also loads the card's battle-panel image through the same
 * asset loader. It exposes that image read-only and drops the reference when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using WebAPI.Gen;

namespace Battle.Pvp
{
	public class Player : CharacterAbstract
	{
		//--------------------------------------------------------------------------------------------------------------
		//	BattleProperty
		//--------------------------------------------------------------------------------------------------------------

		#region Serialize members

		public Texture2D PanelImageTexture
		{
			get
			{
				// Null until Setup has run, and null again after OnDestroy.
				return mPanelImageTexture;
			}
		}

		#endregion Serialize members

		/// <summary>
		/// Indexed by mPositionId, so positions 0 to 5 give the depths in this order; for example,
		/// position 0 gives -460.
		/// </summary>
		protected readonly int[] CHARACTER_DEPTH_BASE = new int[] { -460, -500, -620, -660, -700, -580 };

		#region Non-Serialized members

		protected Texture2D mPanelImageTexture = null;

		#endregion Non-Serialized members

		//--------------------------------------------------------------------------------------------------------------
		//	Unity/MonoBehaviour event method
		//--------------------------------------------------------------------------------------------------------------
		
		#region Unity/MonoBehaviour event method

		//-------------------------------------------------
		// Overrides - Protected
		//-------------------------------------------------

		protected override void OnDestroy()
		{
			// Only the reference is dropped, before the base teardown; the texture object itself
			// is not destroyed here.
			mPanelImageTexture = null;
			base.OnDestroy();
		}

		#endregion Unity/MonoBehaviour event method

		//--------------------------------------------------------------------------------------------------------------
		//	public/internal
		//--------------------------------------------------------------------------------------------------------------
		#region public/internal
		//-------------------------------------------------
		// Virtual - Public
		//-------------------------------------------------

		//-------------------------------------------------
		// Override - Public
		//-------------------------------------------------

		public override void Setup(int localId, int memberId, UnityEngine.GameObject shellObject, Data.Player.Card card, AssetLoader loader, WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse response = null)
		{
			// Set before base.Setup so the base sees the player side throughout setup.
			mIsPlayer = true;
			base.Setup(localId, memberId, shellObject, card, loader, response);

            // The card's master record is looked up by CardId after base setup has finished.
            var md = MasterData.Get<Data.Gen.MstCardInfo>(card.CardId);
			// The cast through object compiles whatever type loader.Get returns. At runtime it
			// yields null for a null result and throws InvalidCastException if the asset is not a
			// Texture2D.
			mPanelImageTexture = (Texture2D)(object)loader.Get(md.GetBattlePanelImagePath());
		}

		public override Party GetParty()
		{
			var controller = BattlePvpScene.Instance.Controller;
			return controller.PlayerParty;
		}
		public override Party GetOpponentParty()
		{
			var controller = BattlePvpScene.Instance.Controller;
			return controller.OpponentParty;
		}

		#endregion public/internal

		//--------------------------------------------------------------------------------------------------------------
		//	protected/private
		//--------------------------------------------------------------------------------------------------------------
		#region protected/private
		
		#endregion protected/private

		//-------------------------------------------------
		// Overrides - Protected
		//-------------------------------------------------

		#region protected/private

		protected override List<CharacterAbstract> GetOpponentList()
		{
			var controller = BattlePvpScene.Instance.Controller;
			// The targets are the opponent party's characters.
			return controller.OpponentParty.CharacterList;
		}

		protected override int GetBaseDepth()
		{
			return CHARACTER_DEPTH_BASE[mPositionId];
		}

		protected override int GetAnimatorIndex()
		{
		    return 1;
		}

		protected override LeaderSkill GetLeaderSkill(BattlePvpScene main)
		{
			return main.Controller.PlayerParty.LeaderSkill;
		}

		protected override WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse.PlayerBattleInfo GetBattleInfo(WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse response)
		{
			// Battle data is read from the player's own section of the battle-start response.
			return response.player_battle_info;
		}

		protected override string[][] GetPositionDirectionTable()
		{
			return PLAYER_POSITION_TO_DIR_NAME_TABLE;
		}

		protected override GameObject[] GetStandingPositionArray()
		{
			// Standing-position objects come from the scene's player-side array.
			return BattlePvpScene.Instance.PlayerStandPositions;
		}
		#endregion protected/private
	}
}
