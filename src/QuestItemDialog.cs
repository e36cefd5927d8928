/*
 * Dialog whose message label is set through a write-only property.
 */
using UnityEngine;
using Quest;

public class QuestItemDialog : MonoBehaviour
{
	[SerializeField]
	private UILabel Message;
	
	public string message {set{ Message.text = value;}}
}
