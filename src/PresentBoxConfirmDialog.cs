/*
 * Shows the details of a received present, looked up by id in the present box response, and lets
 * the player close the dialog or ask the scene to delete that present.
 */
using UnityEngine;
using static WebAPI.Gen.GetUserPresentBox;

public class PresentBoxConfirmDialog : MonoBehaviour
{
	[SerializeField]
	private UILabel title;

	[SerializeField]
	private UILabel itemName;

	[SerializeField]
	private UILabel itemNum;

	[SerializeField]
	private UILabel text;

	[SerializeField]
	private UILabel message;

	[SerializeField]
	private GameObject status;

	[SerializeField]
	private PresentBoxIcon icon;

	private PresentBoxScene scene;

	private string presentId;

	public void Init(PresentBoxScene scene, string id)
	{
		this.scene = scene;
		presentId = id;
		GetUserPresentBoxResponse.ReceivedPresentList mv = null;
		// If the id is not in received_present_list, the method returns with the widgets as they
		// were; presentId is already stored, so OnDelete still passes it on.
		scene.Context.getUserPresentBoxResponse.received_present_list.TryGetValue(id, out mv);
		if (mv == null)
		{
			return;
		}
		title.gameObject.SetActive(true);
		itemName.gameObject.SetActive(true);
		itemNum.gameObject.SetActive(true);
		message.gameObject.SetActive(false);
		text.gameObject.SetActive(true);
		status.SetActive(true);
		title.text = mv.title;
		itemName.text = PresentBoxScene.GetPresentName(mv.category, mv.id);
		// Count and unit are joined with no space between them, e.g. 5 followed by the category's
		// unit.
		itemNum.text = string.Concat(new object[]
		{
			mv.count,
			PresentBoxScene.GetItemUnit(mv.category)
		});
		text.text = mv.text;
		icon.SetIcon(scene.Context.assets, mv.category, mv.id, mv.level);
	}

	public void OnClose()
	{
		SoundManager.Play(SoundID.SE_0002);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void OnDelete()
	{
		SoundManager.Play(SoundID.SE_0002);
		// The dialog is not destroyed here; removing it is left to the scene's Delete.
		scene.Delete(presentId);
	}
}
