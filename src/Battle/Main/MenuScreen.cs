/*
 * Runs the battle menu as a coroutine. Run stops time, opens the inherited pause screen and waits
 * for IsDone. Back, by button or back key, records BACK, closes the menu and restores the scene's
 * time scale. Retire records RETIRE and leaves the menu open with time stopped, for the caller to
 * handle through Code.
 */
using System.Collections;
using UnityEngine;

namespace Battle.Main
{
	/// <summary>
	/// バトルメニュー
	/// </summary>
	public class MenuScreen : PauseScreen
	{
		public enum ReturnCode
		{
			UNKNOWN, //! 初期値
			BACK,    //! 戻る
			RETIRE,  //! 撤退する
		};

		protected ReturnCode mReturnCode = ReturnCode.UNKNOWN;
		public ReturnCode Code
		{
			get{ return mReturnCode; }
		}
		
		protected bool mIsOpen = false;
		public bool IsOpen
		{
			get { return mIsOpen; }
		}

		/// <summary>
		/// メニュー表示用のEnumerator.
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator Run()
		{
			mIsOpen = true;

			mReturnCode = ReturnCode.UNKNOWN;
			Time.timeScale = 0;
			
			Open();
			
			using (CommonUI.BackButton.AddCallback(OnClickBackToBattleButton, true))
			{
				while (!IsDone)
				{
					yield return null;
				}

				// For RETIRE or UNKNOWN, the menu stays open and timeScale stays 0.
				if (mReturnCode == ReturnCode.BACK)
				{
					Close();
					Time.timeScale = BattleMainScene.Instance.TimeScale;
				}
			}
		}
		
		/// <summary>
		/// [撤退する] ボタン.
		/// </summary>
		public void OnClickRetirementButton()
		{
			SoundManager.Play(SoundID.SE_0015, false, 2);
			
			mReturnCode = ReturnCode.RETIRE;
			
			IsDone = true;

			mIsOpen = false;
		}
		
		/// <summary>
		/// [戻る] ボタン.
		/// </summary>
		public void OnClickBackToBattleButton()
		{
			SoundManager.Play(SoundID.SE_0015, false, 2);
			
			mReturnCode = ReturnCode.BACK;
			
			IsDone = true;

			mIsOpen = false;
		}
	}
}
