/*
 * Sets up a Gasha button from loaded assets and button data: SetData attaches a TextureButton to
 * the texture object, exposes its onClick list, and fills in the cost icon, name and amount.
 * TextureButton shows the press by swapping images rather than by tinting.
 */
using System.Collections.Generic;
using UnityEngine;

using GashaData = Gasha;

public class GashaButton : MonoBehaviour {
	public UITexture Texture;
	public UITexture CostIcon;
	public UILabel CostName;
	public UILabel CostLabel;

	public List<EventDelegate> onClick { get; private set; }

	public void SetData(AssetLoader assets, GashaData.GashaButtonData data) {
		var button = NGUITools.AddMissingComponent<TextureButton>(Texture.gameObject);
		// Null until SetData runs, so callers add handlers only after setup.
		onClick = button.onClick;

		var costIcon = data.GetCostIcon();
		if (!string.IsNullOrEmpty(costIcon)) {
			CostIcon.mainTexture = assets.Get(costIcon) as Texture;
		}
		NGUITools.AddWidgetCollider(Texture.gameObject);
		button.target = Texture;
		button.normalTexture = assets.Get(data.ButtonImage) as Texture;
		button.pressTexture = assets.Get(data.ButtonOnImage) as Texture;
		// All four colours are white and the duration is 0, so the tint never changes and only the
		// texture swap shows a press.
		button.defaultColor =
		button.hover =
		button.pressed =
		button.disabledColor =
		Color.white;
		button.duration = 0;
		button.SetState(UIButtonColor.State.Normal, false);

		CostName.text = data.CostName;
		// A CostValue of 3 gives "×3".
		CostLabel.text = string.Format("×{0}", data.CostValue);
	}

	class TextureButton : UIButton {
		public UITexture target;
		public Texture normalTexture;
		public Texture pressTexture;

		public override void SetState(State state, bool immediate) {
			base.SetState(state, immediate);

			// Disabled matches no case, so the target keeps whatever image it last had.
			switch (state) {
			case State.Normal:
			case State.Hover:
				target.mainTexture = normalTexture;
				target.MakePixelPerfect();
				break;
			case State.Pressed:
				target.mainTexture = pressTexture;
				target.MakePixelPerfect();
				break;
			}
		}
	}
}
