/*
 * Opponent-side character for PvP battles. It marks itself as not the player, then answers every
 * side-dependent hook in the shared character base from the opponent's point of view. Its own
 * party is the controller's OpponentParty, and its opposing party and target list come from the
 * player side. Battle info, direction table, standing positions and leader skill are all taken
 * from the opponent-side fields. This makes it the mirror of Player.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Pvp
{
	public class Opponent : CharacterAbstract
	{
		//--------------------------------------------------------------------------------------------------------------
		//	BattleProperty
		//--------------------------------------------------------------------------------------------------------------

		#region Serialize members

		#endregion Serialize members

		protected readonly int[] CHARACTER_DEPTH_BASE = new int[] { -960, -920, -800, -760, -880, -1000 };

		#region Non-Serialized members

		#endregion Non-Serialized members

		//--------------------------------------------------------------------------------------------------------------
		//	Unity/MonoBehaviour event method
		//--------------------------------------------------------------------------------------------------------------

		#region Unity/MonoBehaviour event method

		//-------------------------------------------------
		// Overrides - Protected
		//-------------------------------------------------

		#endregion Unity/MonoBehaviour event method

		//--------------------------------------------------------------------------------------------------------------
		//	public/internal
		//--------------------------------------------------------------------------------------------------------------
		#region public/internal
		//-------------------------------------------------
		// Virtual - Public
		//-------------------------------------------------

		public override void Setup(int localId, int memberId, GameObject shellObject, Data.Player.Card card, AssetLoader loader, WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse response = null)
		{
			// Set before base.Setup runs, so anything the base reads from mIsPlayer during setup
			// already sees the opponent side.
			mIsPlayer = false;
			base.Setup(localId, memberId, shellObject, card, loader, response);
		}

		//-------------------------------------------------
		// Overrides - Public
		//-------------------------------------------------

		public override Party GetParty()
		{
			var controller = BattlePvpScene.Instance.Controller;
			// Sides are mirrored: for an opponent its own party is OpponentParty and its opposing
			// party is PlayerParty.
			return controller.OpponentParty;
		}
		public override Party GetOpponentParty()
		{
			var controller = BattlePvpScene.Instance.Controller;
			return controller.PlayerParty;
		}

		#endregion public/internal

		//--------------------------------------------------------------------------------------------------------------
		//	protected/private
		//--------------------------------------------------------------------------------------------------------------
		#region protected/private

		//-------------------------------------------------
		// Virtual - Public
		//-------------------------------------------------

		#endregion protected/private

		//-------------------------------------------------
		// Overrides - Protected
		//-------------------------------------------------

		#region protected/private

		protected override List<CharacterAbstract> GetOpponentList()
		{
			var controller = BattlePvpScene.Instance.Controller;
			// The targets are the player party's characters.
			return controller.PlayerParty.CharacterList;
		}

		protected override int GetBaseDepth()
		{
			// mPositionId must be between 0 and 5, because the table has six entries; for example,
			// position 2 gives -800. Any other value throws IndexOutOfRangeException.
			return CHARACTER_DEPTH_BASE[mPositionId];
		}

		protected override int GetAnimatorIndex()
		{
            // Player returns 1 and Opponent returns 2, so the two sides select different animator
            // entries.
            return 2;
		}

		protected override LeaderSkill GetLeaderSkill(BattlePvpScene main)
		{
			return main.Controller.OpponentParty.LeaderSkill;
		}

		protected override WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse.PlayerBattleInfo GetBattleInfo(WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse response)
		{
			// Battle data is read from the rival's section of the battle-start response.
			return response.rival_battle_info;
		}

		protected override string[][] GetPositionDirectionTable()
		{
			return OPPONENT_POSITION_TO_DIR_NAME_TABLE;
		}

		protected override GameObject[] GetStandingPositionArray()
		{
			// Standing-position objects come from the scene's opponent-side array.
			return BattlePvpScene.Instance.OpponentStandPositions;
		}
		#endregion protected/private
	}
}
