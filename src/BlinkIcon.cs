/*
 * Cycles a set of objects on a UniRx timer: SetTarget shows the first and hides the rest, then
 * each interval activates the next and deactivates the previous until this component is destroyed.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

public class BlinkIcon : MonoBehaviour
{
    public void SetTarget(float interval, params GameObject[] targets)
    {
        if (interval <= 0 || targets.Length == 0) {
            return;
        }

        if (targets[0] != null) {
            targets[0].SetActive(true);
        }
        foreach (var target in targets.Skip(1)) {
            if (target != null) {
                target.SetActive(false);
            }
        }

        Observable.Interval(TimeSpan.FromSeconds(interval))
            .Select(x => x + 1)
            .TakeWhile(_ => this != null)
            .Subscribe(x => {
                // Ticks start at 1, so with three targets tick 1 shows targets[1] and hides
                // targets[0].
                var newIcon = targets[x % targets.Length];
                if (newIcon != null) {
                    newIcon.SetActive(true);
                }
                var oldIcon = targets[(x - 1) % targets.Length];
                if (oldIcon != null && oldIcon != newIcon) {
                    oldIcon.SetActive(false);
                }
            });
    }
}
