using UnityEngine;

/// <summary>
/// The tutorial's UI parts, in the additive scene "TutorialScene" that TutorialController loads
/// on first use: the navigation dialogs, the slide show dialog and the guide icons, which
/// TutorialController places on the common overlay.
/// </summary>
public class TutorialScene : MonoBehaviour
{
	public TutorialNaviDialog NaviDialogPrefab;
	public TutorialNaviDialog MiddleNaviDialogPrefab;
	public TutorialSlideDialog SlideDialogPrefab;

	public GameObject GuideArrow;
	public GameObject GuideFlickSide;
	public GameObject GuideFlickDown;
	public GameObject GuideTap;
	public GameObject GuideMove;

	public static TutorialScene Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		// The scene goes with the next level load; TutorialController then loads it again.
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
