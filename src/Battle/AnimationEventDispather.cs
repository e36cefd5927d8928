/*
 * Relays animation events from five differently named handlers to a single callback, passing this
 * component's GameObject and the event tag. The handlers behave identically, so an animation clip
 * can call whichever name fits its context. An exception thrown by the callback is passed to
 * SceneManager.ErrorHandler instead of propagating.
 */
using UnityEngine;

namespace Battle
{
	public class AnimationEventDispather : MonoBehaviour
	{
		protected System.Action<GameObject, string> mAction;

		/// <summary>
		/// Only the action is kept; the callback receives this component's own gameObject, not the
		/// argument.
		/// </summary>
		public void SetCallback(GameObject gameObject, System.Action<GameObject, string> action)
		{
			mAction = action;
		}

		public void GroundAnimationEvent(string tag)
		{
			try
			{
				if(mAction != null)
				{
					mAction(gameObject, tag);
				}
			}
			catch(System.Exception e)
			{
				SceneManager.ErrorHandler(e);
				return;
			}
		}

		public void EnemyAnimationEvent(string tag)
		{
			try
			{
				if(mAction != null)
				{
					mAction(gameObject, tag);
				}
			}
			catch(System.Exception e)
			{
				SceneManager.ErrorHandler(e);
				return;
			}
		}

		public void PlayerAnimationEvent(string tag)
		{
			try
			{
				if(mAction != null)
				{
					mAction(gameObject, tag);
				}
			}
			catch(System.Exception e)
			{
				SceneManager.ErrorHandler(e);
				return;
			}
		}
		
		public void UnisonCutinAnimationEvent(string tag)
		{
			try
			{
				if(mAction != null)
				{
					mAction(gameObject, tag);
				}
			}
			catch(System.Exception e)
			{
				SceneManager.ErrorHandler(e);
				return;
			}
		}

		public void ItemDropAnimationEvent(string tag)
		{
			try
			{
				if(mAction != null)
				{
					mAction(gameObject, tag);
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
