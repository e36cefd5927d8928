/*
 * Pool of reusable OpCommand objects, filled to capacity as soon as it is constructed. Commands
 * are handed out through GetNextInstance, which is used by the OpCommand factories.
 */
namespace Battle.Pvp
{
	public class OpCommandManager : InstancePoolBuffer<OpCommand>
	{
		//--------------------------------------------------------------------------------------------------------------
		//	public/internal
		//--------------------------------------------------------------------------------------------------------------
		#region public/internal
		public OpCommandManager(int max)
			: base(max, true)
		{
			for (int i = 0; i < max; ++i)
			{
				// The id argument is not read by CreateObject; each call pushes one fresh command
				// onto the pool.
				CreateObject(i);
			}
		}
		
		public override OpCommand CreateObject(int id)
		{
			OpCommand work = new OpCommand();
			InitializeObject(work);
			mObjectsPool.Push(work);
			return work;
		}
		
		public override OpCommand InitializeObject(OpCommand obj)
		{
			return obj;
		}
		#endregion public/internal
	}
}
