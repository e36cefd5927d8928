/*
 * Builds an update stream that emits 0, 1, 2 and so on whenever scaled Time.time since the
 * previous emission exceeds span; the timer starts at creation.
 */
using UniRx;

namespace Battle
{
	public static class BattleObservable
	{
		/// <summary>
		/// TimeScale が考慮された EveryUpdate
		/// </summary>
		/// <param name="span">
		/// 最初の通知から何秒後に通知するか？
		/// </param>
		public static IObservable<long> CreateTimeScaledTimeSpanObservable(float span)
		{
			float last = UnityEngine.Time.time;
			long count = 0;
			return Observable.EveryUpdate()
				.Where(_ => (UnityEngine.Time.time - last) > span)
				.Do(_ => last = UnityEngine.Time.time)
				.Select(_ =>  count ++);
		}
	}
}
