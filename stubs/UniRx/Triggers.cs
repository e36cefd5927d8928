// Stand-in for UniRx (UniRx.Triggers): UpdateAsObservable on a component, through a small
// trigger behaviour added to its object, which ends its observers when destroyed.
using UnityEngine;

namespace UniRx.Triggers
{
	public class ObservableUpdateTrigger : MonoBehaviour
	{
		Subject<Unit> update;

		void Update()
		{
			if (update != null) update.OnNext(Unit.Default);
		}

		void OnDestroy()
		{
			if (update != null) update.OnCompleted();
		}

		public IObservable<Unit> UpdateAsObservable()
		{
			return update ?? (update = new Subject<Unit>());
		}
	}

	public static class ObservableTriggerExtensions
	{
		public static IObservable<Unit> UpdateAsObservable(this Component component)
		{
			if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
			var trigger = component.GetComponent<ObservableUpdateTrigger>();
			if (trigger == null) trigger = component.gameObject.AddComponent<ObservableUpdateTrigger>();
			return trigger.UpdateAsObservable();
		}
	}
}
