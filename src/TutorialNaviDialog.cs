using UnityEngine;

/// <summary>
/// A navigation character's message. Lock is a cover that takes taps while the dialog opens;
/// TutorialController turns it off.
/// </summary>
public class TutorialNaviDialog : MonoBehaviour
{
	public UILabel Text;
	public UIWidget Shinoa;
	public UIWidget Guren;
	public UIWidget Lock;
}
