/*
 * Stacks overlay objects in their own NGUI wrapper panels and keeps their draw depths ordered.
 * AddChild clones a prefab into a new wrapper panel and can add a full-screen collider widget
 * behind it. It records the wrapper and the clone's panels, then renumbers the depths. Update
 * drops entries whose clone is destroyed or inactive, destroys their wrappers, and renumbers when
 * any were removed. Later entries get higher depth ranges, so the newest overlay draws on top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class OverlayController : MonoBehaviour
{
    public UIPanel ChildPanelPrefab;
    
    public IEnumerable<GameObject> Children
    {
        get
        {
            return mOverlayChildren.Select(x => x.Child);
        }
    }
    
    private List<OverlayChild> mOverlayChildren = new List<OverlayChild>();

    // returns new clone of prefab
    public GameObject AddChild(GameObject prefab, bool coverUI = true)
    {
        // The prefab is activated for cloning so the clone starts active, which keeps Update from
        // removing it at once; the prefab's previous state is restored below.
        var prevActive = prefab.activeSelf;
        prefab.SetActive(true);
        
        // create clone
        var parent = NGUITools.AddChild(gameObject, ChildPanelPrefab.gameObject).GetComponent<UIPanel>();
        var child = NGUITools.AddChild(parent.gameObject, prefab);

        // cache child's panels
        var allPanels = child.GetComponentsInChildren<UIPanel>().OrderBy(x => x.depth).ToList();
        
        parent.name = "OverlayChildPanel";
        child.name = prefab.name;

        NGUITools.SetLayer(parent.gameObject, gameObject.layer);

        if (coverUI)
        {
            var cover = NGUITools.AddWidget<UIWidget>(parent.gameObject);
            // The cover sits at depth -99, below the clone's widgets. It is anchored to the UI
            // root with zero offsets so it fills the root, and its collider catches input aimed at
            // anything underneath.
            cover.depth = -99;
            cover.SetAnchor(cover.root.gameObject, 0, 0, 0, 0);
            NGUITools.AddWidgetCollider(cover.gameObject);
        }

        parent.gameObject.SetActive(true);
        
        prefab.SetActive(prevActive);

        var t = new OverlayChild();
        t.Panel = parent;
        t.Child = child;
        t.ChildPanels = allPanels;
        t.Removed = false;
        mOverlayChildren.Add(t);
        
        RefreshChildrenDepth();

        return child;
    }

    private void RefreshChildrenDepth()
    {
        // Entries are walked in insertion order, and each one receives a contiguous depth range
        // starting at base_depth.
        var base_depth = 0;

        foreach (var c in mOverlayChildren)
        {
            if (c.ChildPanels.Count == 0)
            {
                c.Panel.depth = base_depth;
                base_depth += 1;
            }
            else
            {
                // head and tail are the lowest and highest child depths relative to the wrapper,
                // and head is capped at 0 so the wrapper never sits above its lowest child.
                // Example: with base_depth 3, wrapper depth 0 and child panels at 2 and 5, head is
                // 0 and tail is 5. The wrapper becomes 3, the children become 5 and 8, and the
                // next base_depth is 9.
                var p0 = c.Panel.depth;

                var head = c.ChildPanels[0].depth - p0;
                var tail = c.ChildPanels[c.ChildPanels.Count - 1].depth - p0;

                if (head > 0)
                {
                    head = 0;
                }

                c.Panel.depth = (base_depth - head);

                foreach (var p in c.ChildPanels)
                {
                    p.depth += base_depth - head - p0;
                }

                base_depth += tail - head + 1;
            }
        }
    }

    private void Update()
    {
        foreach (var c in mOverlayChildren)
        {
            // A destroyed clone compares equal to null through Unity's overload, and a deactivated
            // clone is treated as closed as well.
            if (c.Child == null || !c.Child.activeSelf)
            {
                Destroy(c.Panel.gameObject);
                c.Removed = true;
            }
        }

        // Removal happens after the loop because the list cannot change inside the foreach.
        var removedCount = mOverlayChildren.RemoveAll(x => x.Removed);
        if (removedCount > 0)
        {
            RefreshChildrenDepth();
        }
    }

    private class OverlayChild
    {
        public UIPanel Panel;
        public GameObject Child;
        public List<UIPanel> ChildPanels;
        public bool Removed;
    }
}
