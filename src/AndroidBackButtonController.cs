/*
 * Sends the Escape key, which Unity reports for the Android back button, to the newest callback on
 * a stack of handlers. The constructor adds a receiver component that checks the key each frame,
 * and AddCallback pushes a handler and returns a disposable that removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using System;

public class AndroidBackButtonController
{
	class AndroidBackButtonReceiver : MonoBehaviour
	{
		public AndroidBackButtonController controller;

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				controller.OnPressBackButton();
			}
		}
	}

	AndroidBackButtonReceiver mReceiver;
	List<Action> mCallbackStack;

	public AndroidBackButtonController(GameObject target)
	{
		mReceiver = target.AddComponent<AndroidBackButtonReceiver>();
		mReceiver.controller = this;
		mCallbackStack = new List<Action>();
	}

	void OnPressBackButton()
	{
		var target = mCallbackStack.LastOrDefault();
		if (target != null)
		{
			target();
		}
	}

	public IDisposable AddCallback(Action callback, bool once = true)
	{
		if (callback == null)
		{
			callback = () => { };
		}

		if (once)
		{
			var original = callback;
			// The wrapper removes itself before calling the original, so a one-shot handler runs
			// once and the entry beneath it becomes the top.
			callback = () =>
			{
				mCallbackStack.Remove(callback);
				original();
			};
		}

		mCallbackStack.Add(callback);
		return Disposable.Create(() => mCallbackStack.Remove(callback));
	}

	public void ClearCallbacks()
	{
		mCallbackStack.Clear();
	}
}
