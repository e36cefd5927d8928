/*
 * Pools ParamFluctuateEffect instances in fixed-capacity mode, so an empty pool creates a new
 * instance under the parent instead of reusing one that is in use.
 */
using System;
using UnityEngine;

namespace Battle
{
	public class ParamFluctuateEffectManager : InstancePoolBuffer<ParamFluctuateEffect>
	{
		protected InstancePoolBuffer<ParamFluctuateEffect> mPool;
		protected GameObject mOriginal;
		protected GameObject mParent;
		
		public ParamFluctuateEffectManager(GameObject prefab, int max, GameObject parent)
			: base(max, true)
		{
			mOriginal = prefab;
			mParent = parent;
		}
		
	    public override void Dispose()
	    {
			base.Dispose();

			// Base Dispose first returns every in-use effect to the pool, so this loop covers them
			// all.
			while(mObjectsPool.Count > 0)
			{
				ParamFluctuateEffect obj = mObjectsPool.Pop();

				UnityEngine.Object.Destroy(obj);
			}

			mObjectsPool.Clear();
	    }

		public override ParamFluctuateEffect CreateObject(int id)
		{
			GameObject instance = NGUITools.AddChild(mParent, mOriginal);
			ParamFluctuateEffect obj = instance.GetComponent<ParamFluctuateEffect>();

			NGUITools.SetChildLayer(instance.transform, LayerMask.NameToLayer("BattleMiddle"));

			// Objects are left inactive, so callers must activate them; the push lets
			// GetNextInstance pop the new object.
			InitializeObject(obj);
			mObjectsPool.Push(obj);
			
			return obj;
		}
		
		public override ParamFluctuateEffect InitializeObject(ParamFluctuateEffect obj)
		{
			obj.gameObject.SetActive(false);
			return obj;
		}
	}
}
