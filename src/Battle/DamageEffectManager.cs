using UnityEngine;

namespace Battle
{
	/// <summary>
	/// どう効果用のオブジェクトを管理するプールです.
	/// </summary>
	public class DamageEffectManager : InstancePoolBuffer<DamageEffect>
	{
		protected InstancePoolBuffer<DamageEffect> mPool;
		protected GameObject mOriginal;
		protected GameObject mParent;

		/// <summary>
		/// 初期化を行います.
		/// </summary>
		/// <param name="prefab">生成に使うプレハブ.</param>
		/// <param name="max">生成する最大数.</param>
		public DamageEffectManager(GameObject prefab, int max, GameObject parent)
			: base(max, true)
		{
			mOriginal = prefab;
			mParent = parent;
		}
		
		/// <summary>
		/// スプライトオブジェクトの生成を行います.
		/// </summary>
		/// <param name="id">割り当てるIDです.</param>
		/// <returns>生成したオブジェクト.</returns>
		public override DamageEffect CreateObject(int id)
		{
			// Each pooled effect is a child of the given parent on the BattleFront layer.
			GameObject instance = NGUITools.AddChild(mParent, mOriginal);
			DamageEffect effect = instance.GetComponent<DamageEffect>();
			NGUITools.SetChildLayer(instance.transform, LayerMask.NameToLayer("BattleFront"));
			InitializeObject(effect);
			// The new object is pushed straight into the pool, so it is available right after
			// creation.
			mObjectsPool.Push(effect);
			return effect;
		}

		/// <summary>
		/// オブジェクトの初期化を行います.
		/// </summary>
		/// <param name="obj">初期化するオブジェクト.</param>
		/// <returns>初期化したオブジェクト.</returns>
		public override DamageEffect InitializeObject(DamageEffect obj)
		{
			(obj as DamageEffect).gameObject.SetActive(false);
			return obj;
		}
	}
} // end namespace Battle
