// Stand-in for the immersive mode plug-in (a component that hides the device's system bars): the
// stand-in device has none, so it is enabled from the start.
using UnityEngine;

public class ImmersiveModeEnabler : MonoBehaviour { }
