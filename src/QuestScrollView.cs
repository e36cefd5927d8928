/*
 * Fills an NGUI grid inside a scroll view with child objects and lays them out. Awake caches both
 * components, so Create and Init work only after it has run.
 */
using UnityEngine;

[RequireComponent(typeof(UIScrollView))]
[RequireComponent(typeof(UIGrid))]
public class QuestScrollView : MonoBehaviour
{
	private UIGrid mGrid;
	private UIScrollView mScrollView;
	private GameObject[] mChilds;
	public GameObject[] childs
	{
		get
		{
			return mChilds;
		}
	}
	
	public GameObject[] Create(GameObject prefab, int max)
	{
		mChilds = new GameObject[max];
		for (int i = 0; i < max; i++)
		{
			mChilds[i] = Instantiate(prefab) as GameObject;
			mChilds[i].transform.parent = transform;
			// Sets the scale back to one after reparenting.
			mChilds[i].transform.localScale = Vector3.one;
		}

		mGrid.Reposition();
		mScrollView.ResetPosition();

		return mChilds;
	}

	public void Init(GameObject[] childs)
	{
		mChilds = childs;
		mGrid.Reposition();
		mScrollView.ResetPosition();
	}

	public void Delete()
	{
		// Reads the count once and takes child 0 each pass. Unparenting first lowers childCount at
		// once, since Destroy takes effect only later in the frame.
		for (int i = transform.childCount, j = 0; j < i; j++)
		{
			Transform child = transform.GetChild(0);
			child.parent = null;
			Destroy(child.gameObject);
		}
	}

	private void Awake()
	{
		mGrid = GetComponent<UIGrid>();
		mScrollView = GetComponent<UIScrollView>();
	}
}
