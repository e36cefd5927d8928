/*
 * Cycles through Icons, showing one at a time: each Update checks whether Interval seconds have
 * passed since the last switch, then hides the current icon and shows the next.
 */
using UnityEngine;

public class AlternatelyDisplayIcon : MonoBehaviour {
	[SerializeField] private GameObject[] Icons;
	[SerializeField] private float Interval = 1f;

	private int mIconIndex;

	private float mStartTime;

	void Awake()
	{
		this.mIconIndex = 0;
		this.mStartTime = Time.time;
	}

	void OnEnable()
	{
		Icons [this.mIconIndex].gameObject.SetActive (true);
	}

	void OnDisnable()
	{
		Icons [this.mIconIndex].gameObject.SetActive (false);
	}
	
	void Update() {
		if (Time.time - this.mStartTime >= this.Interval) {
			Icons[this.mIconIndex].gameObject.SetActive(false);
			// Wraps past the last icon, so with three icons the index runs 0, 1, 2, 0.
			this.mIconIndex = (this.mIconIndex + 1) % this.Icons.Length;
			Icons[this.mIconIndex].gameObject.SetActive(true);
			this.mStartTime = Time.time;
		}
	}
}
