/*
 * Drives a scrolling ground Animator whose playback speed and one of two float parameters, Speed
 * or ReverseSpeed, follow a value stored by SetScrollSpeed. StartListening routes the Animator's
 * event dispatcher to the battle scene and subscribes to every frame. On frames in play, round
 * start, enemy sortie or the lose screen, it pushes the stored speed to the Animator when that
 * speed differs from what was applied.
 */
using System;
using UnityEngine;
using UniRx;

namespace Battle.Main {
	public class Ground : MonoBehaviour {
	    protected Animator mAnimator;
	    protected float mScrollSpeed;
	    protected string mAnimationName;

		public Animator Animator {
			get { return mAnimator; }
		}

	    protected void Awake() {
	        mAnimator = gameObject.GetComponent<Animator>();
	        // The animation is frozen until a speed is set and pushed.
	        mAnimator.speed = 0.0f;

	        mScrollSpeed = 0.0f;
	        mAnimationName = "Speed";
	    }

	    public IDisposable StartListening() {
	        var main = BattleMainScene.Instance;
	        // Captured per subscription; it starts at the current speed, and the check below also
	        // compares the live parameter, so a value already stored still gets applied.
	        var prevScrollSpeed = mScrollSpeed;

	        var dispather = GetComponent<AnimationEventDispather>();
	        if( null != dispather ) {
	            dispather.SetCallback(main.gameObject, main.GroundAnimationEvent);
	        }

	        return Observable.EveryUpdate()
	            .Select(_ => main)
	                .Where(main_ => main_.GameStatus == BattleMainScene.GameState.ON_GAME
	                            ||  main_.GameStatus == BattleMainScene.GameState.ENEMY_SORTIE
	                            ||  main_.GameStatus == BattleMainScene.GameState.ROUND_START
	                            ||  main_.SaveInfos.IsLoseScreen)
	            .Subscribe(main_ => {
	            // Animator is only written when the speed or the active parameter's value differs,
	            // so a steady speed costs little per frame.
	            if( prevScrollSpeed != mScrollSpeed || mAnimator.GetFloat(mAnimationName) != mScrollSpeed ) {
	                mAnimator.SetFloat(mAnimationName, mScrollSpeed);
	                mAnimator.speed = mScrollSpeed;
	                prevScrollSpeed = mScrollSpeed;
	            }
	        });
	    }

		/// <summary>
		/// Zeroes the parameter of the other direction at once so only the chosen one carries the
		/// speed; the chosen parameter and Animator.speed are written on the next qualifying frame.
		/// </summary>
		public void SetScrollSpeed(float scrollSpeed, bool isForward) {
			if( isForward ) {
				mAnimationName = "Speed";
				mAnimator.SetFloat("ReverseSpeed", 0.0f);
			}
			else {
				mAnimationName = "ReverseSpeed";
				mAnimator.SetFloat("Speed", 0.0f);
			}
			mScrollSpeed = scrollSpeed;
		}
	};
};
