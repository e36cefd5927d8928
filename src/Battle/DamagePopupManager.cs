/*
 * Pools DamagePopup objects cloned from a prefab under a parent object. Each created popup gets
 * its own depth range from its id and the BattleFront layer, starts inactive and is pushed onto
 * mObjectsPool. Dispose runs the base disposal, then destroys the GameObject of every popup left
 * in that pool.
 */
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// ダメージ表示用オブジェクトを管理するプールです.
	/// </summary>
	public class DamagePopupManager : InstancePoolBuffer<DamagePopup>
	{
		/// <summary>
		/// Each id gets ten depths: id 3 starts at 32030. A popup with more than ten sprites would
		/// reach into the next id's range.
		/// </summary>
		protected const int BASE_DEPTH = 32000;

		protected InstancePoolBuffer<DamagePopup> mPool;
		protected GameObject mOriginal;
		protected GameObject mParent;

		/// <summary>
		/// 初期化を行います.
		/// </summary>
		/// <param name="prefab">生成に使うプレハブ.</param>
		/// <param name="max">生成する最大数.</param>
		public DamagePopupManager(GameObject prefab, int max, GameObject parent = null)
			: base(max, true)
		{
			mOriginal = prefab;
			mParent = parent;
		}

		/// <summary>
		/// リソースの解放を行います.
		/// </summary>
		public override void Dispose()
		{
			// 親クラスのリソース破棄を呼ぶ
			base.Dispose();

			while (mObjectsPool.Count > 0)
			{
				// Pops and destroys each popup until the pool is empty.
				DamagePopup widget = mObjectsPool.Pop();
				UnityEngine.Object.Destroy(widget.gameObject);
			}
			mObjectsPool.Clear();	// 明示的にクリアを呼ばないといつまでも表示されているゴーストできちゃうので
		}

		/// <summary>
		/// スプライトオブジェクトの生成を行います.
		/// </summary>
		/// <param name="id">割り当てるIDです.</param>
		/// <returns>生成したオブジェクト.</returns>
		public override DamagePopup CreateObject(int id)
		{
			GameObject instance = NGUITools.AddChild(mParent, mOriginal);
			DamagePopup damage = instance.GetComponent<DamagePopup>();
			// Runs before InitializeObject and before any Show, because Show relies on the sizes
			// SetDepth records.
			damage.SetDepth(BASE_DEPTH + id * 10);
			NGUITools.SetChildLayer(instance.transform, LayerMask.NameToLayer("BattleFront"));
			InitializeObject(damage);
			mObjectsPool.Push(damage);
			return damage;
		}

		/// <summary>
		/// オブジェクトの初期化を行います.
		/// </summary>
		/// <param name="obj">初期化するオブジェクト.</param>
		/// <returns>初期化したオブジェクト.</returns>
		public override DamagePopup InitializeObject(DamagePopup obj)
		{
			(obj as DamagePopup).gameObject.SetActive(false);
			return obj;
		}
	}
}
