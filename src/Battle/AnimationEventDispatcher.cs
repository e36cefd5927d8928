/*
 * Forwards animation event tags to one stored callback, together with a context object that
 * defaults to this component's own GameObject; an exception from the callback goes to
 * SceneManager.ErrorHandler.
 */
using UnityEngine;

namespace Battle
{
	public class AnimationEventDispatcher : MonoBehaviour
	{
		protected object mObject;
		protected System.Action<string, object> mAction;
		
		public void SetCallback(System.Action<string, object> action, object obj = null)
		{
			mAction = action;
			mObject = (obj != null ? obj : gameObject);
		}
		
		public void OnAnimationEvent(string tag)
		{
			try
			{
				if(mAction != null)
				{
					mAction(tag, mObject);
				}
			}
			catch(System.Exception e)
			{
				SceneManager.ErrorHandler(e);
				return;
			}
		}
	}
}
