/*
 * Shows a dialog that reports the player's stone count and offers a purchase. Cancel plays a sound
 * and destroys the dialog. Purchase opens StonePurchaseScene with two callbacks and then destroys
 * the dialog at once: the first callback hides and disables the common overlay and the cameras
 * passed to Init, and the second re-enables them. Init must run before purchase so that the camera
 * array is set.
 */
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// @note
	/// 鬼呪石補充ダイアログ
	/// </summary>
	public class BattleShortageDialog : MonoBehaviour
	{
		[SerializeField]
		protected UILabel Label;
		
		/// <summary>
		/// Set by Init; each entry must carry both a Camera and a UICamera, as EnableCameras
		/// toggles both.
		/// </summary>
		GameObject[] mCameras;

		public void Init(GameObject[] cameras)
		{
			mCameras = cameras;
			// The [ff0000]...[-] markup colours the count red in the NGUI label.
			Label.text = string.Format ("鬼呪石が不足しています。\r\n購入しますか？\r\n\r\n所持鬼呪石　[ff0000]{0}[-]個", PlayerData.Status.Stones);
		}
		public void OnClickCancel()
		{
			//SE再生
			SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);

			GameObject.Destroy(gameObject);
		}
		
		/// <summary>
		/// @note
		/// 鬼呪石補充ボタンを押した時のコールバック
		/// </summary>
		public void OnClickStonePurchase()
		{
			//SE再生
			SoundManager.Play( SoundID.SE_0002, false, (int) SoundChannel.SE );

			StonePurchaseScene.Open(() =>
			{
				// Sprites, colliders and widgets under the overlay are switched off so it neither
				// draws nor takes input; the second callback restores the same three.
				UISprite[] overlaySprites = CommonUI.Instance.Overlay.GetComponentsInChildren<UISprite>();
				//オーバレイのスプライトを非表示にする
				foreach (UISprite Sprite in overlaySprites)
				{
					Sprite.enabled = false;
				}

				Collider[] overlayColliders = CommonUI.Instance.Overlay.GetComponentsInChildren<Collider>();
				for (int i = 0; i < overlayColliders.Length; i++)
				{
					Collider colider = overlayColliders[i];
					colider.enabled = false;
				}

				UIWidget[] overlayWidgets = CommonUI.Instance.Overlay.GetComponentsInChildren<UIWidget>();
				for (int i = 0; i < overlayWidgets.Length; i++)
				{
					UIWidget widget = overlayWidgets[i];
					widget.enabled = false;
				}

				EnableCameras(false);
			},
			() =>
			{
				UISprite[] overlaySprites = CommonUI.Instance.Overlay.GetComponentsInChildren<UISprite>();
				//オーバレイのスプライトを表示する
				foreach (UISprite Sprite in overlaySprites)
				{
					Sprite.enabled = true;
				}

				Collider[] overlayColliders = CommonUI.Instance.Overlay.GetComponentsInChildren<Collider>();
				for (int i = 0; i < overlayColliders.Length; i++)
				{
					Collider colider = overlayColliders[i];
					colider.enabled = true;
				}

				UIWidget[] overlayWidgets = CommonUI.Instance.Overlay.GetComponentsInChildren<UIWidget>();
				for (int i = 0; i < overlayWidgets.Length; i++)
				{
					UIWidget widget = overlayWidgets[i];
					widget.enabled = true;
				}

				EnableCameras(true);
			});

			GameObject.Destroy(gameObject);
		}

		protected void EnableCameras(bool state)
		{
			//!@note ここ強引に摘んだのでなんとなーく気持ち悪いかも(^o^;)

			//キャッシュ
			var count = mCameras.Length;

			//3Dモデルカメラの有効状態を切り替える
			for ( var i = 0 ; i < count ; i++ )
			{
				mCameras[i].GetComponent<Camera>().enabled  = state;
				mCameras[i].GetComponent<UICamera>().enabled = state;
			}
		}
	}
}
