using UnityEngine;
using Data.Gen;

namespace Battle
{
	/// <summary>
	/// スペシャルスキルを表すクラスです.
	/// </summary>
	public class SpecialSkill
	{
		/// <summary>
		/// スキル名です.
		/// </summary>
		public string Name;

		/// <summary>
		/// スキル画像です.
		/// </summary>
		public Texture Image;

		/// <summary>
		/// スキルのレベルです.
		/// </summary>
		public int Level;

		/// <summary>
		/// ステータスの種類です.
		/// </summary>
		public int AttributeId;

		/// <summary>
		/// 効果タイプです.
		/// </summary>
		public int EffectType;

		/// <summary>
		/// 効果値です.
		/// </summary>
		public int EffectValue;

		/// <summary>
		/// 効果時間です.
		/// </summary>
		public float EffectTime;

		/// <summary>
		/// 重ね掛け制限です.
		/// </summary>
		public int AllowOverlap;

		/// <summary>
		/// 効果ターゲットです.
		/// </summary>
		public int EffectTarget;

		/// <summary>
		/// 攻撃対象です.
		/// </summary>
		public int AttackTarget;

		/// <summary>
		/// 発動率です.
		/// </summary>
		public float HitRate;

		/// <summary>
		/// 発動モーションキーです.
		/// </summary>
		public string MotionKey;

		/// <summary>
		/// ボイスキーです.
		/// </summary>
		public string VoiceKey;

		/// <summary>
		/// Only the image reference is released; the texture itself is not destroyed here.
		/// </summary>
		public void Dispose()
		{
			Image = null;
		}
	}
}
