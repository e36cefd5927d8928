/*
 * Declares the battle scene's nested enumerations for leader skills, character attributes,
 * positions, run speeds, races, field effects, item ranks and game states.
 */
using Battle.Main;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static WebAPI.Gen.EndBattle;

public partial class BattleMainScene : MonoBehaviour, IScene, IScene<BattleMainSceneContext>
{
	public enum LeaderSkillEffect
	{
		HP_UP,
		ATTACK_UP,
		DEFFENSE_UP,
		RECOVER_UP,
		UNISON_UP,
		AGILITY_UP,
		ENEMY_MOVE_DECRESE,
		EXP_UP,
		GOLD_UP,
		VITALITY_UP,
		SORTIE_COST_DOWN,
		RESIST_UP,
		BREAK_RATE_UP
	}
	
	public enum CharaAttribute
	{
		FIRE,
		WATER,
		TREE,
		LITE,
		DARKNESS,
		NONE
	}
	
	public enum CharaType
	{
		SIDE,
		FRONT,
		BEHIND,
		NONE
	}
	
	public enum PositionName
	{
		BEHIND_1,
		SIDE_1,
		FRONT_2,
		FRONT_1,
		SIDE_2,
		BEHIND_2,
		/// <summary>
		/// MAX takes value 6, one past BEHIND_2, so it equals the number of positions listed above
		/// it.
		/// </summary>
		MAX
	}
	
	public enum RunSpeed
	{
		VERY_SLOW,
		NORMAL,
		FAST,
		VERY_FAST,
		ULTRA_FAST
	}
	
	public enum CharaRace
	{
		VAMPIRE,
		JOHN,
		HUMAN,
		DEMON
	}
	
	public enum FieldEffect
	{
		/// <summary>
		/// Numbering starts at 1, so SUMMON_LEVEL_SET is 14 and the default value 0 matches no
		/// named effect.
		/// </summary>
		ATTACK_UP = 1,
		ATTACK_DOWN,
		DEFENSE_UP,
		DEFENSE_DOWN,
		HP_UP,
		HP_DOWN,
		AGILITY_UP,
		AGILITY_DOWN,
		RECOVER_UP,
		RECOVER_DOWN,
		UNISON_UP,
		UNISON_DOWN,
		POISON,
		SUMMON_LEVEL_SET
	}
	
	public enum DrapItemRank
	{
		N,
		R,
		SR,
		SSR
	}
	
	public enum GameState
	{
		/// <summary>
		/// NOP is value 0, so it is also the default of an unassigned GameState.
		/// </summary>
		NOP,
		WAIT,
		ENEMY_SORTIE,
		BOSS_SORTIE,
		ROUND_START,
		CONTINUE,
		ON_GAME,
		WIN,
		LOSE
	}
}
