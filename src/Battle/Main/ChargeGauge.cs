using System;
using UnityEngine;
using UniRx;

namespace Battle.Main
{
	/// <summary>
	/// 敵の移動ゲージ. Fills with the field enemy's move points up to Const.MOVE_POINT_MAX, when the
	/// enemy dashes forward; empty while no enemy is on the field.
	/// </summary>
	public class ChargeGauge : BattleMainListener
	{
		[SerializeField] public Gauge Gauge;

		protected CompositeDisposable mEventResources = new CompositeDisposable();

		public IDisposable StartListening()
		{
			return StartListening((BattleMainScene main) =>
			{
				EnemyStatus enemy = main.FieldEnemy;
				Gauge.SetValue(null != enemy ? enemy.MovePoint : 0f, Const.MOVE_POINT_MAX);
			}).AddTo(mEventResources);
		}

		public void OnDestroy()
		{
			mEventResources.Dispose();
			mEventResources.Clear();
		}
	}
}
