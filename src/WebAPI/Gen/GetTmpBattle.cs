/*
 * Declares the session call to /quest/get_tmp_battle.php and the full battle setup it returns:
 * quest and area ids, enemies and their attack tables, the stage and its field effect, the
 * player's ap and grade, the party, item usage and the supporter. The constructor adds no form
 * fields, so the request carries nothing beyond what the session supplies. The data nests as
 * EnemyInfo to AttackInfo to AttackSpecialInfo, and as StageInfo to FieldEffect to EffectList.
 * Every type here only holds properties.
 */
using System;
using WebAPI;

namespace WebAPI.Gen
{
	public class GetTmpBattle : GenAPI<GetTmpBattle.GetTmpBattleResponse>
	{
		public GetTmpBattle()
		{
			this.useSession = true;
			this.url = "/quest/get_tmp_battle.php";
		}

		public class GetTmpBattleResponse : SessionResponse
		{
			public int quest_id { get; set; }

			public int area_manager_id { get; set; }

			public int area_type { get; set; }

			public HashResponse<EnemyInfo> enemy_info { get; set; }

			public StageInfo stage_info { get; set; }

			public PlayerInfo player_info { get; set; }

			public PartyInfo party_info { get; set; }

			public HashResponse<UseItemInfo> use_item_info { get; set; }

			public SupporterInfo supporter_info { get; set; }

			/// <summary>
			/// One enemy: base stats, icon, motion and voice keys, drops and sortie_wait_time. Its
			/// attacks are in the attack_info collection, while move_attack_info holds a single
			/// movement-attack setting.
			/// </summary>
			public class EnemyInfo
			{
				public int enemy_id { get; set; }

				public string name { get; set; }

				public int level { get; set; }

				public int race { get; set; }

				public int attribute { get; set; }

				public int attack { get; set; }

				public int defense { get; set; }

				public int recover { get; set; }

				public int hitpoint { get; set; }

				public int agility { get; set; }

				public int vitality { get; set; }

				public int icon { get; set; }

				public HashResponse<AttackInfo> attack_info { get; set; }

				public MoveAttackInfo move_attack_info { get; set; }

				public string sortie_motion_key { get; set; }

				public string wait_motion_key { get; set; }

				public string charge_motion_key { get; set; }

				public string move_motion_key { get; set; }

				public string down_motion_key { get; set; }

				public string death_motion_key { get; set; }

				public string voice_key { get; set; }

				public int drop_item_rank { get; set; }

				public int drop_gold { get; set; }

				public int drop_card_exp { get; set; }

				public int sortie_wait_time { get; set; }
			}

			/// <summary>
			/// One entry of an enemy's attack table. attack_special_flag and attack_special_info
			/// are separate properties, and nothing in this type links them.
			/// </summary>
			public class AttackInfo
			{
				public int attack_weight { get; set; }

				public int attack_rate { get; set; }

				public int attack_hit { get; set; }

				public int attack_attribute { get; set; }

				/// <summary>
				/// These are the first of three pairs (flont, side, behind), each with slots 1 and
				/// 2.
				/// </summary>
				public int attack_flont1 { get; set; }

				public int attack_flont2 { get; set; }

				public int attack_side1 { get; set; }

				public int attack_side2 { get; set; }

				public int attack_behind1 { get; set; }

				public int attack_behind2 { get; set; }

				public int attack_change_rate { get; set; }

				public int attack_special_flag { get; set; }

				public AttackSpecialInfo attack_special_info { get; set; }

				public string attack_special_voice_key { get; set; }

				public string attack_motion_key { get; set; }
			}

			/// <summary>
			/// Holds four fixed effect and parameter slots numbered 1 to 4 rather than a list. A
			/// slot that is never assigned stays at its int default of 0.
			/// </summary>
			public class AttackSpecialInfo
			{
				public string special_attack_name { get; set; }

				public int special_attack_wait_time { get; set; }

				public int special_attack_vitality { get; set; }

				public int special_attack_effect1 { get; set; }

				public int special_attack_effect_param1 { get; set; }

				public int special_attack_effect2 { get; set; }

				public int special_attack_effect_param2 { get; set; }

				public int special_attack_effect3 { get; set; }

				public int special_attack_effect_param3 { get; set; }

				public int special_attack_effect4 { get; set; }

				public int special_attack_effect_param4 { get; set; }
			}

			public class MoveAttackInfo
			{
				public int move_attack_time { get; set; }

				public int move_attack_rate { get; set; }

				public int move_attack_move_distance { get; set; }
			}

			/// <summary>
			/// Per-stage settings. field_effect nests the stage attribute and its effect list.
			/// </summary>
			public class StageInfo
			{
				public string name { get; set; }

				public int way { get; set; }

				public int start_point { get; set; }

				public int boss_flag { get; set; }

				public int lose_grade_point { get; set; }

				public string battle_background_img { get; set; }

				public int lose_ranking_point { get; set; }

				public string prologue_scenario_path { get; set; }

				public string epilogue_scenario_path { get; set; }

				public FieldEffect field_effect { get; set; }
			}

			/// <summary>
			/// This is a different type from the FieldEffect nested in GetUserQuestList's reply,
			/// even though both have the same properties.
			/// </summary>
			public class FieldEffect
			{
				public int attribute { get; set; }

				public HashResponse<EffectList> effect_list { get; set; }
			}

			/// <summary>
			/// Each effect carries up to two conditions, cond1 and cond2, each paired with its own
			/// parameter.
			/// </summary>
			public class EffectList
			{
				public string text { get; set; }

				public int effect { get; set; }

				public int effect_param { get; set; }

				public int cond1 { get; set; }

				public int cond1_param { get; set; }

				public int cond2 { get; set; }

				public int cond2_param { get; set; }
			}

			public class PlayerInfo
			{
				public int ap { get; set; }

				/// <summary>
				/// The only DateTime among the player fields; the others are int.
				/// </summary>
				public DateTime recovery_time { get; set; }

				public int grade_id { get; set; }

				public int grade_point { get; set; }
			}

			/// <summary>
			/// The party is stored as fixed slots: leader_id plus member_id1 to member_id4, which
			/// gives at most five ids.
			/// </summary>
			public class PartyInfo
			{
				public int party_id { get; set; }

				public string party_name { get; set; }

				public int leader_id { get; set; }

				public int member_id1 { get; set; }

				public int member_id2 { get; set; }

				public int member_id3 { get; set; }

				public int member_id4 { get; set; }
			}

			/// <summary>
			/// Two counts for one item: use_item_count and total_item_count.
			/// </summary>
			public class UseItemInfo
			{
				public int use_item_count { get; set; }

				public int total_item_count { get; set; }
			}

			/// <summary>
			/// Has the same properties as the supporter entries in GetSupporterList, plus player_id
			/// and friend_flag, but it is a separate type.
			/// </summary>
			public class SupporterInfo
			{
				public int player_id { get; set; }

				public string player_name { get; set; }

				public int player_level { get; set; }

				public int player_grade { get; set; }

				public string last_login_date { get; set; }

				public int leader_card_id { get; set; }

				public int card_level { get; set; }

				public int card_max_level { get; set; }

				public int card_exp { get; set; }

				public int card_special_skill_level { get; set; }

				public int point { get; set; }

				public int friend_flag { get; set; }
			}
		}
	}
}
