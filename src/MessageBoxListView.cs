/*
 * Fills the scroll view with one column per information entry, then repositions the grid once,
 * after every column exists.
 */
using WebAPI.Gen;
using UnityEngine;

public class MessageBoxListView : MonoBehaviour
{
    [SerializeField]
    GameObject ColumnPrefab;

    UIScrollView mView;

    UIGrid mGrid;

    public void Init(MessageBoxScene scene)
    {
        mView = GetComponentInChildren<UIScrollView>();
        mGrid = mView.GetComponent<UIGrid>();

        GetInformationList.GetInformationListResponse response = scene.Context.getInformationListResponse;

        GetInformationList.GetInformationListResponse.InformationList list = null;

        foreach (string id in response.information_list.Keys)
        {
            response.information_list.TryGetValue(id, out list);

            MessageBoxListColumn column = NGUITools.AddChild(mView.gameObject, ColumnPrefab.gameObject).GetComponent<MessageBoxListColumn>();
            column.Init(scene, id);
            // Zero-pads the order to four digits, so order 7 gives the suffix "0007". Names that
            // are sorted as text then follow numeric order up to 9999.
            column.name = ColumnPrefab.name + string.Format("{0:0000}", list.order);
        }

        mGrid.Reposition();
    }
}
