using UnityEngine;
using Data.Gen;

namespace Battle
{
	/// <summary>
	/// リーダースキルを表すクラスです.
	/// </summary>
	public class LeaderSkill
	{
		/// <summary>
		/// スキル名です.
		/// </summary>
		public string Name;

		/// <summary>
		/// スキルテキストです.
		/// </summary>
		public string Text;

		/// <summary>
		/// ステータスの種類です.
		/// </summary>
		public int AttributeId;

		/// <summary>
		/// 効果タイプ
		/// </summary>
		public int[] Effect;

		/// <summary>
		/// 効果の数値
		/// </summary>
		public float[] EffectParam;

		/// <summary>
		/// 発動条件
		/// </summary>
		public int[] Cond;

		/// <summary>
		/// 発動パラメータ
		/// </summary>
		public float[] CondParam;

		public LeaderSkill()
		{
		}

		/// <summary>
		/// 初期化をします
		/// </summary>
		/// <param name="mls">マスターデータのリーダースキルのデータ</param>
		public LeaderSkill(MstLeaderSkill mls)
		{
			this.Name = mls.mls_name;
			this.Text = mls.mls_text;
			// Effect length sets the sizes of the other three arrays, so index k in each array
			// refers to the same effect.
			this.AttributeId = mls.GetAttributeId();
			this.Effect = mls.GetEffectIdList();
			int length = this.Effect.Length;
			// Passing the effect count keeps the param, condition and condition-param arrays the
			// same length as Effect.
			this.EffectParam = mls.GetEffectParamList(length);
			this.Cond = mls.GetCondIdList(length);
			this.CondParam = mls.GetCondParamList(length);
		}
	}
}
