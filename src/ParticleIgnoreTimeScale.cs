/*
 * Advances its particle system by unscaled frame time each Update, so it keeps playing while
 * Time.timeScale is zero.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleIgnoreTimeScale : MonoBehaviour {

	[SerializeField]
	ParticleSystem mParticle;

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, so the reference fills
	/// itself in.
	/// </summary>
	void Reset() {
		mParticle = GetComponent<ParticleSystem>();
	}

	void Update() {
		if(mParticle != null) {
			mParticle.Simulate(Time.unscaledDeltaTime, true, false);
		}
	}
}
