/*
 * Shows one received present as a name label and an amount label.
 */
using UnityEngine;

public class PresentBoxReceivedListColumn : MonoBehaviour
{
	[SerializeField]
	private UILabel label;

	[SerializeField]
	private UILabel num;

	public void Init(string name, string num)
	{
		label.text = name;
		this.num.text = num;
	}
}
