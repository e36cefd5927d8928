/*
 * Each frame, passes BattleMainScene.Instance to the action unless its menu is open; returns the
 * subscription to dispose, or null for a null action.
 */
using System;
using UnityEngine;
using UniRx;

namespace Battle
{
	public class BattleMainListener : MonoBehaviour
	{
		public IDisposable StartListening(Action<BattleMainScene> action)
		{
			IDisposable disposable = null;

			if (action != null)
			{
				disposable = Observable.EveryUpdate()
					.Select(_ => BattleMainScene.Instance)
					.Where(i => !i.IsMenuOpen)
					.Subscribe(i => action(i));
			}

			return disposable;
		}
	}
}
