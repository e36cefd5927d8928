using UnityEngine;

namespace Battle
{
	/// <summary>
	/// ダメージ表示で使うそれぞれの数字のラベルを管理します
	/// </summary>
	public class DamageLabel : MonoBehaviour
	{
		protected bool mIsFinished;

		/// <summary>
		/// 終了フラグ.
		/// </summary>
		public bool isFinished { get { return mIsFinished; } }

		// Use this for initialization
		protected void Start()
		{
			mIsFinished = false;
			UISprite sprite = GetComponent<UISprite>();

			if (BattleContext.Contents == BattleContext.ContentType.MAIN)
			{
				// The atlas is chosen by battle type when the label starts.
				sprite.atlas.name = "BattleAtlas";
			}
			else
			{
				sprite.atlas.name = "BattlePvpAtlas";
			}
		}

		/// <summary>
		/// アニメーション終了時に呼ばれる場所.
		/// </summary>
		public void OnFinishedAnimation()
		{
			// Called from an animation event; DamagePopup waits for every shown digit to set this
			// before recycling.
			mIsFinished = true;
		}
	}
} // end namespace Battle
