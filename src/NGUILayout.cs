/*
 * Builds NGUI widgets with immediate-style calls, similar to GUILayout, on its own UIRoot. Each
 * new widget is anchored below or to the right of the previous one, depending on the alignment on
 * top of a stack. Begin calls push a container onto containerStack and an alignment onto the
 * alignment stack, and End calls pop both, so Begin and End calls must be balanced. When an area
 * closes, EndArea sizes it to fit its contents and stretches its children across it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NGUILayout {
	enum AlignmentMode {
		Vertical,
		Horizontal,
	}

	public NGUILayout() {
		UIPanel root = MakeRootPanel();
		rootContainer = NGUITools.AddWidget<UIWidget>(root.gameObject);
		rootContainer.name = "Container";
		rootContainer.pivot = UIWidget.Pivot.TopLeft;
		// Top and bottom both use relative 1, and left and right both use 0, so the root container
		// collapses to a zero-size point at the panel's top-left corner, and children grow down
		// and right from there.
		rootContainer.topAnchor.Set(root.transform, 1, 0);
		rootContainer.leftAnchor.Set(root.transform, 0, 0);
		rootContainer.bottomAnchor.Set(root.transform, 1, 0);
		rootContainer.rightAnchor.Set(root.transform, 0, 0);
		rootContainer.ResetAnchors();
		rootContainer.UpdateAnchors();

		// The root container is always on the stack, so NewChild always has a parent.
		containerStack = new Stack<UIWidget>();
		containerStack.Push(rootContainer);

		// The root lays out vertically.
		alignment = new Stack<AlignmentMode>();
		alignment.Push(AlignmentMode.Vertical);
	}


	public UIRoot root { get; private set; }

	/// <summary>
	/// The widget the next child anchors to; null means the next child anchors to its container's
	/// edge instead.
	/// </summary>
	UIWidget rootContainer;
	Stack<UIWidget> containerStack;
	Stack<AlignmentMode> alignment;
	UIRect lastAddedChild;

	UIPanel MakeRootPanel() {
		UIPanel panel = NGUITools.CreateUI(false, 0);
		root = panel.root;
		root.name = "NGUILayout";
		root.scalingStyle = UIRoot.Scaling.Constrained;
		root.fitWidth = true;
		root.fitHeight = true;
		// A constrained 720x1280 reference resolution that is fitted to both the screen width and
		// height.
		root.manualWidth = 720;
		root.manualHeight = 1280;

		var camera = panel.GetComponentInChildren<Camera>();
		camera.backgroundColor = Color.black;

		// Removing the listener keeps this camera from adding another AudioListener to the scene.
		var listener = camera.GetComponent<AudioListener>();
		if(listener != null) {
			GameObject.Destroy(listener);
		}

		return panel;
	}

	/// <summary>
	/// Creates a zero-size widget in the current container and anchors it after lastAddedChild
	/// along the current alignment.
	/// </summary>
	T NewChild<T>() where T : UIWidget {
		var container = containerStack.Peek();
		var child = NGUITools.AddWidget<T>(container.gameObject);
		child.pivot = UIWidget.Pivot.TopLeft;
		child.width = 0;
		child.height = 0;

		if(alignment.Peek() == AlignmentMode.Vertical) {
			child.leftAnchor.Set(container.transform, 0, contentMargin);
			if(lastAddedChild == null) {
				// In vertical mode, with margin 8 and Space(20), the first child's top sits 28
				// pixels below the container's top.
				child.topAnchor.Set(container.transform, 1, -contentMargin - space);
			}
			else {
				// Relative 0 on the previous child means its bottom edge, so each child stacks
				// below the one before it.
				child.topAnchor.Set(lastAddedChild.transform, 0, -contentMargin - space);
			}
		}
		else {
			// In horizontal mode, the child's top stays at the container's top less the margin,
			// and the child follows the previous child's right edge (relative 1).
			child.topAnchor.Set(container.transform, 1, -contentMargin);
			if(lastAddedChild == null) {
				child.leftAnchor.Set(container.transform, 0, contentMargin + space);
			}
			else {
				child.leftAnchor.Set(lastAddedChild.transform, 1, contentMargin + space);
			}
		}

		// The space applies only to this child and is reset for the next.
		space = 0;

		child.ResetAnchors();
		child.UpdateAnchors();

		lastAddedChild = child;
		return child;
	}

	/// <summary>
	/// Clearing lastAddedChild makes the area's first child anchor to the area's own edges.
	/// </summary>
	UIWidget BeginArea(AlignmentMode mode) {
		var area = NewChild<UIWidget>();
		containerStack.Push(area);
		lastAddedChild = null;

		alignment.Push(mode);

		return area;
	}

	/// <summary>
	/// Pops the area and its alignment together; the popped alignment is the closed area's own
	/// mode.
	/// </summary>
	UIWidget EndArea() {
		var area = containerStack.Pop();
		var next = alignment.Pop();

		// set area size.
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(area.transform);
		// Adds the margin and 2 pixels to the content bounds, so content measuring 100x40 gives a
		// 110x50 area.
		area.width = (int)bounds.size.x + contentMargin + 2;
		area.height = (int)bounds.size.y + contentMargin + 2;

		foreach(var child in area.transform.Cast<Transform>()) {
			var rect = child.GetComponent<UIRect>();

			if(rect == null) {
				continue;
			}

			// Vertical areas stretch every child to the right edge and only the last child to the
			// bottom; horizontal areas stretch every child to the bottom and only the last child
			// to the right.
			if(next == AlignmentMode.Vertical) {
				rect.rightAnchor.Set(area.transform, 1, -contentMargin);
				if(rect == lastAddedChild) {
					rect.bottomAnchor.Set(area.transform, 0, contentMargin);
				}
			}
			else {
				rect.bottomAnchor.Set(area.transform, 0, contentMargin);
				if(rect == lastAddedChild) {
					rect.rightAnchor.Set(area.transform, 1, -contentMargin);
				}
			}
			rect.ResetAnchors();
			rect.UpdateAnchors();
		}

		// Making the closed area the last child lets the next sibling follow the whole area.
		lastAddedChild = area;

		return area;
	}

	public void Destroy() {
		GameObject.Destroy(root.gameObject);
	}


	public UILabel Label(string text) {
		var label = NewChild<UILabel>();
		label.name = "Label";

		label.trueTypeFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
		label.fontSize = 24;
		// ResizeFreely lets the zero-size label grow to fit its text.
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.alignment = NGUIText.Alignment.Left;
		label.text = text;
		return label;
	}


	/// <summary>
	/// A clickable label with a collider and a UIButton that runs the callback on click.
	/// </summary>
	public void Button(string text, Action callback) {
		var label = NewChild<UILabel>();
		label.name = "Button";

		label.trueTypeFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
		label.fontSize = 32;
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.alignment = NGUIText.Alignment.Center;
		label.text = text;

		NGUITools.AddWidgetCollider(label.gameObject);

		var button = label.gameObject.AddComponent<UIButton>();
		// A duration of 0 makes the button's state color change at once.
		button.duration = 0;
		EventDelegate.Add(button.onClick,
		() => callback());
	}


	int contentMargin = 8;
	float space = 0;

	/// <summary>
	/// Only the last call before the next widget counts; repeated calls overwrite the value and do
	/// not add up.
	/// </summary>
	public void Space(float pixels) {
		space = pixels;
	}

	public void BeginVertical() {
		var container = BeginArea(AlignmentMode.Vertical);
		container.name = "Vertical";
	}

	public void EndVertical() {
		EndArea();
	}

	public void BeginHorizontal() {
		var container = BeginArea(AlignmentMode.Horizontal);
		container.name = "Horizontal";
	}

	public void EndHorizontal() {
		EndArea();
	}

	public void BeginScrollView() {
		var container = BeginArea(AlignmentMode.Vertical);
		container.name = "ScrollView";
	}

	public void EndScrollView() {
		// The visible viewport has a fixed height of 100 pixels, whatever the content height.
		var height = 100;

		var scrollArea = EndArea();

		// The clipping panel is added next to the area and copies its top and left anchors, so it
		// takes the area's place in the layout.
		var panel = NGUITools.AddChild<UIPanel>(scrollArea.parent.gameObject);
		panel.clipping = UIDrawCall.Clipping.SoftClip;
		panel.clipSoftness = Vector2.zero;
		panel.topAnchor.Set(scrollArea.topAnchor.target, scrollArea.topAnchor.relative, scrollArea.topAnchor.absolute);
		panel.leftAnchor.Set(scrollArea.leftAnchor.target, scrollArea.leftAnchor.relative, scrollArea.leftAnchor.absolute);
		// The panel spans 100 pixels down and the area's width across from the copied corner.
		panel.bottomAnchor.Set(panel.topAnchor.target, panel.topAnchor.relative, panel.topAnchor.absolute - height);
		panel.rightAnchor.Set(panel.leftAnchor.target, panel.leftAnchor.relative, panel.leftAnchor.absolute + scrollArea.width);

		panel.ResetAnchors();
		panel.UpdateAnchors();
		panel.onClipMove += OnClipMove;

		// The next widget follows the 100-pixel viewport, not the full content height.
		lastAddedChild = panel;


		scrollArea.transform.parent = panel.transform;
		// Releasing the top and bottom anchors lets the content move vertically inside the panel
		// while it stays stretched across the panel's width.
		scrollArea.topAnchor.target = null;
		scrollArea.bottomAnchor.target = null;
		scrollArea.leftAnchor.Set(panel.transform, 0, 0);
		scrollArea.rightAnchor.Set(panel.transform, 1, 0);
		scrollArea.ResetAnchors();
		scrollArea.UpdateAnchors();

		var scrollView = panel.gameObject.AddComponent<UIScrollView>();
		scrollView.movement = UIScrollView.Movement.Vertical;

		NGUITools.AddWidgetCollider(scrollArea.gameObject);
		scrollArea.gameObject.AddComponent<UIDragScrollView>();

		// Each collider inside, including button colliders, also gets a UIDragScrollView, so a
		// drag that starts on a button still scrolls.
		foreach(var button in scrollArea.GetComponentsInChildren<Collider>()) {
			NGUITools.AddMissingComponent<UIDragScrollView>(button.gameObject);
		}
	}

	void OnClipMove(UIPanel panel) {
		// Child 0 is the scroll area moved in by EndScrollView; colliders of its direct children
		// are turned on only while visible, so clipped buttons cannot be pressed.
		var children = panel.transform.GetChild(0);
		foreach(Transform child in children) {
			var widget = child.GetComponent<UIWidget>();
			if(widget != null && child.GetComponent<Collider>() != null) {
				child.GetComponent<Collider>().enabled = panel.IsVisible(widget);
			}
		}
	}
}
