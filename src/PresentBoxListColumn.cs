/*
 * Displays one present box entry, either an unclaimed present or a history record, using data
 * already held in the scene's context. Init and InitHistory look up the id, then both pass through
 * the private Init, which fills the title, quantity, deadline and icon. Each wires the button to a
 * different handler that calls back into the scene. The static getters let the list view's sort
 * comparers read a row's deadline, receive date and id from a grid child's transform.
 */
using System;
using UnityEngine;

public class PresentBoxListColumn : MonoBehaviour
{
	[SerializeField]
	private UILabel title;

	[SerializeField]
	private UILabel itemNum;

	[SerializeField]
	private UILabel limit;

	[SerializeField]
	private PresentBoxIcon icon;

	[SerializeField]
	private UIButton button;

	[SerializeField]
	private UILabel buttonLabel;

	private PresentBoxScene scene;

	private string presentId;

	private DateTime receiveLimit;

	private DateTime receiveDate;

	public void Init(PresentBoxScene scene, string id)
	{
		presentId = id;
		// Must be set before the private Init runs, because Init loads the icon through
		// scene.Context.assets.
		this.scene = scene;
		WebAPI.Gen.GetUserPresentBox.GetUserPresentBoxResponse.PresentList present = null;
		scene.Context.getUserPresentBoxResponse.present_list.TryGetValue(id, out present);
		Init(present.title, present.name, present.category, present.id, present.level, present.count, present.receive_limit);
		// Set replaces any earlier handler, so a row reused across modes keeps only one click
		// action.
		EventDelegate.Set(button.onClick, OnClickReceive);
	}

	public void InitHistory(PresentBoxScene scene, string id)
	{
		presentId = id;
		this.scene = scene;
		WebAPI.Gen.GetUserPresentBox.GetUserPresentBoxResponse.ReceivedPresentList present = null;
		scene.Context.getUserPresentBoxResponse.received_present_list.TryGetValue(id, out present);
		Init(present.title, present.name, present.category, present.id, present.level, present.count, present.receive_limit);
		// Only history rows set receiveDate, the key that SortByDate orders by.
		receiveDate = present.receive_date;
		buttonLabel.text = "確認";
		EventDelegate.Set(button.onClick, OnClick);
	}

	private void Init(string title, string name, int category, int id, int level, int num, DateTime limit)
	{
		this.title.text = title;
		itemNum.text = GetItemNumString(category, id, num);
		this.limit.text = "受取期限 " + limit.ToString("yyyy/MM/dd HH:mm");
		receiveLimit = limit;
		icon.SetIcon(scene.Context.assets, category, id, level);
	}

	public void OnClickReceive()
	{
		Debug.Log("OnClickReceive");
		SoundManager.Play(SoundID.SE_0002, false, 2);
		scene.Receive(presentId);
	}

	public void OnClick()
	{
		Debug.Log("OnClick");
		SoundManager.Play(SoundID.SE_0004, false, 2);
		scene.OpenConfirmDialog(presentId);
	}

	private static string GetItemNumString(int category, int id, int num)
	{
		// Example: a present name of Gold with num 300 gives Gold, two spaces, a full-width X,
		// then 300.
		return PresentBoxScene.GetPresentName(category, id) + "  Ｘ" + num;
	}

	/// <summary>
	/// These getters expect a transform that carries a PresentBoxListColumn, as every grid row
	/// built by the list view does.
	/// </summary>
	public static DateTime GetLimit(Transform t)
	{
		return t.GetComponent<PresentBoxListColumn>().receiveLimit;
	}

	public static DateTime GetDate(Transform t)
	{
		return t.GetComponent<PresentBoxListColumn>().receiveDate;
	}

	public static string GetPresentId(Transform t)
	{
		return t.GetComponent<PresentBoxListColumn>().presentId;
	}
}
