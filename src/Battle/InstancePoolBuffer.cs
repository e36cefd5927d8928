using System.Collections.Generic;

namespace Battle
{
	/// <summary>
	/// Base pool that tracks in-use objects in a list and free ones in a stack; freed slots in the
	/// list become null and are refilled first.
	/// </summary>
	public abstract class InstancePoolBuffer<Type> where Type : class
	{
		/// <summary>
		///	標準最大容量
		/// </summary>
		public const int DEFAULT_CAPACITY_SIZE = 16;

		/// <summary>
		///	使用中オブジェクトリスト
		/// </summary>
		protected List<Type> mUseingObjects;

		/// <summary>
		///	未使用オブジェクトプール
		/// </summary>
		protected Stack<Type> mObjectsPool;

		/// <summary>
		///	Id
		/// </summary>
		protected int mId;

		/// <summary>
		///	容量
		/// </summary>
		protected int mCapacity;

		/// <summary>
		///	容量固定オブジェクト呼び出しのためのフラグ
		/// </summary>
		protected bool mIsFixedCapacitySize;

		/// <summary>
		///	年棒式インデックス ＼(^o^)／
		/// </summary>
		protected int mAgeaIndex;

		/// <summary>
		/// オブジェクト作成用関数
		/// </summary>
		public abstract Type CreateObject(int id);

		/// <summary>
		///	コンストラクタ
		/// </summary>
		public InstancePoolBuffer(int capacity, bool isFixedCapacitySize)
		{
			mId = 0;
			mAgeaIndex = 0;
			mCapacity = capacity;
			mObjectsPool = new Stack<Type>(capacity);
			mUseingObjects = new List<Type>(capacity);
			mIsFixedCapacitySize = isFixedCapacitySize;
		}

		/// <summary>
		/// Capacity stays zero here, so an empty non-fixed pool reuses in-use slot 0 every time.
		/// </summary>
		public InstancePoolBuffer()
		{
			mId = 0;
			mObjectsPool = new Stack<Type>(DEFAULT_CAPACITY_SIZE);
			mUseingObjects = new List<Type>(DEFAULT_CAPACITY_SIZE);
			mIsFixedCapacitySize = false;
		}

		public List<Type> usingObjects
		{
			get
			{
				return mUseingObjects;
			}
		}

		public Stack<Type> objectsPool
		{
			get
			{
				return mObjectsPool;
			}
		}

		/// <summary>
		///	インスタンス解放
		/// </summary>
		public virtual void Dispose()
		{
			// FreeObject writes null into mUseingObjects, not removing it, so the list keeps its
			// length while it is walked by index.
			for (int i = 0; i < mUseingObjects.Count; i++)
			{
				FreeObject(mUseingObjects[i]);
			}
		}

		/// <summary>
		///	使用していないオブジェクトを呼び出す
		/// </summary>
		public virtual Type GetNextInstance()
		{
			Type obj = null;
			Stack<Type> pool = mObjectsPool;
			
			//プールにオブジェクトが残っていない
			if(0 >= pool.Count)
			{
				// Fixed capacity grows by creating new objects; otherwise the oldest slots in the
				// list are reused in round robin order.
				if(mIsFixedCapacitySize)
				{
					// CreateObject puts the new object into the pool, so it is taken back out of
					// it here rather than handed out while still pooled.
					CreateObject(mId++);
					obj = pool.Pop();
				}
				else
				{
					//年棒式に割り当てる
					obj = mUseingObjects[mAgeaIndex ++];
					
					//再利用前に初期化
					UninitializeObject(obj);
					InitializeObject(obj);

					// Wraps after capacity reuses, e.g. capacity 3 cycles through slots 0, 1, 2,
					// 0.
					if (mCapacity <= mAgeaIndex)
					{
						mAgeaIndex = 0;
					}
					
					return obj;
				}
			}
			else
			{
				//プール内のインスタンスを返す
				obj = pool.Pop();
			}
			
			//ここのインスタンスを返却
			if (null != obj)
			{
				//初期化してから返します
				InitializeObject(obj);

				// Fill the first freed slot so the list does not grow with each get/free cycle.
				int index = mUseingObjects.IndexOf(null);
				if (-1 != index)
				{
					mUseingObjects[index] = obj;
				}
				else
				{
					mUseingObjects.Add(obj);
				}
			}
			
			return obj;
		}

		/// <summary>
		///	使い終わったオブジェクトの開放
		/// </summary>
		public void FreeObject(Type obj)
		{
			if (null != obj)
			{
				// Objects not currently in use are ignored, so a double free does nothing.
				int index = mUseingObjects.IndexOf(obj);
				if (-1 != index)
				{
					//オブジェクトの初期化処理
					UninitializeObject(obj);

					//プールに詰めます
					mObjectsPool.Push(obj);
					mUseingObjects[index] = null;
				}
			}
		}


		/// <summary>
		/// オブジェクトの初期化処理
		/// </summary>
		public virtual Type InitializeObject(Type obj)
		{
			return obj;
		}

		/// <summary>
		/// オブジェクトの後片付け
		/// </summary>
		public virtual void UninitializeObject(Type obj)
		{
		}
	}
}
