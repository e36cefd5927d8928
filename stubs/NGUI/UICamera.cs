// Stand-in for NGUI: UICamera, the UI event camera. Nothing is raycast here; it holds the static
// event state the game reads (the current touch, the last hit, the global click callback).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Camera pressedCam;
		public GameObject pressed;
		public float pressTime;
		public ClickNotification clickNotification = ClickNotification.Always;

		// Seconds since the press began.
		public float deltaTime
		{
			get { return RealTime.time - pressTime; }
		}
	}

	public delegate void VoidDelegate(GameObject go);

	public static VoidDelegate onClick;

	// The touch of the event being handled; a tap from the host is one press of this touch.
	public static MouseOrTouch currentTouch = new MouseOrTouch();

	public static RaycastHit lastHit;
}
