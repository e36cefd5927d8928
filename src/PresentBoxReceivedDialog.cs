/*
 * Shows the result of a receive request as rows listing what was granted, followed by a notice
 * when anything was held back. Init waits OPEN_DIALOG_FRAMES Update frames before building.
 * receivedNum totals every granted amount, so the notice can tell whether anything came through at
 * all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WebAPI.Gen;
using UniRx;

public class PresentBoxReceivedDialog : MonoBehaviour
{
	[SerializeField]
	private PresentBoxReceivedListColumn columnPrefab;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private GameObject messagePrefab;

	private string presentId;

	private int receivedNum;

	private static readonly string UNRECEIVED_MESSAGE = "\t所持上限を超えたため、\n一部受け取れませんでした。";
	private static readonly string UNRECEIVED_MESSAGE2 = "\t所持上限を超えたため、\n受け取れませんでした。";

	private static readonly int OPEN_DIALOG_FRAMES = 7;

	public void Init(PresentBoxScene scene, PresentManager.PresentManagerResponse.Result result)
	{
		receivedNum = 0;
		// receivedNum is reset before the deferred build, so the total counts only this result.
		// InitComponents runs once, after seven Update frames.
		Observable.Return(Unit.Default).DelayFrame(OPEN_DIALOG_FRAMES, FrameCountType.Update).Subscribe((Unit _) =>
		{
			this.InitComponents(result);
		});
	}

	private void InitComponents(PresentManager.PresentManagerResponse.Result result)
	{
		if (result.received_list != null)
		{
			// Rows are added in this fixed order. Each call adds its amount to receivedNum even
			// when no row is added.
			AddPresent(6, result.received_list.card_exp);
			AddPresent(5, result.received_list.gold);
			AddPresent(3, result.received_list.card);
			AddPresent(1, result.received_list.stone);
			AddPresent(2, result.received_list.medal);
			AddPresentItem(result.received_list.item);
		}
		// The notice appears as soon as any single withheld category is positive.
		if (result.unreceived_list != null && (result.unreceived_list.stone > 0 || result.unreceived_list.medal > 0 || result.unreceived_list.card > 0 || result.unreceived_list.item.Count > 0 || result.unreceived_list.gold > 0 || result.unreceived_list.card_exp > 0))
		{
			GameObject gameObject = NGUITools.AddChild(scrollView.gameObject, messagePrefab);
			// A nonzero total picks the first message and zero picks the second. For example, 100
			// gold received with one card withheld picks the first.
			gameObject.GetComponentInChildren<UILabel>().text = ((receivedNum != 0) ? UNRECEIVED_MESSAGE : UNRECEIVED_MESSAGE2);
		}
		scrollView.GetComponent<UIGrid>().Reposition();
	}

	private void AddPresent(int category, int num)
	{
		receivedNum += num;
		if (num != 0)
		{
			// Example: num 300 becomes the text 300 followed by that category's unit string.
			AddColumn(PresentBoxScene.GetPresentName(category, 0), num + PresentBoxScene.GetItemUnit(category));
		}
	}

	private void AddPresentItem(WebAPI.GenAPI<PresentManager.PresentManagerResponse>.HashResponse<int> item)
	{
		if (item.Count == 0)
		{
			return;
		}
		using (Dictionary<string, int>.Enumerator enumerator = item.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, int> current = enumerator.Current;
				receivedNum += current.Value;
				if (current.Value == 0)
				{
					continue;
				}
				// Item keys are master item ids. The row name comes from the MstItem record, and
				// the unit comes from category 4.
				Data.Gen.MstItem mstItem = MasterData.Get<Data.Gen.MstItem>(current.Key);
				AddColumn(mstItem.mi_name, current.Value + PresentBoxScene.GetItemUnit(4));
			}
		}
	}

	private void AddColumn(string name, string num)
	{
		PresentBoxReceivedListColumn component = NGUITools.AddChild(scrollView.gameObject, columnPrefab.gameObject).GetComponent<PresentBoxReceivedListColumn>();
		component.Init(name, num);
	}

	public void OnClose()
	{
		SoundManager.Play(SoundID.SE_0002, false, 2);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
