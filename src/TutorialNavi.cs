/*
 * Each static instance names one tutorial navigation text, and Show loads that text asset and
 * shows it through TutorialController.ShowNaviMessage. The returned observable completes only
 * after that message's own observable completes. The AssetLoader lives just long enough to copy
 * the text out and is disposed before the dialog opens. Loading begins when the observable is
 * subscribed.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

/// <summary>
/// チュートリアルのナビメッセージ
/// Each one is the text asset "Tutorial/Text/{name}"; Show loads it and shows its text in the navi
/// dialog (TutorialController.ShowNaviMessage), and ends when the dialog is closed.
/// </summary>
public class TutorialNavi
{
	// ==========================================================================================================

	public static readonly TutorialNavi TutorialPhase01_Area1_Select = new TutorialNavi("TutorialPhase01_Area1_Select");
	public static readonly TutorialNavi TutorialPhase01_Quest1_Select = new TutorialNavi("TutorialPhase01_Quest1_Select");
	public static readonly TutorialNavi TutorialPhase02_Battle01_Intro = new TutorialNavi("TutorialPhase02_Battle01_Intro");
	public static readonly TutorialNavi TutorialPhase03_Reward = new TutorialNavi("TutorialPhase03_Reward");
	public static readonly TutorialNavi TutorialPhase03_Gasha01_Intro = new TutorialNavi("TutorialPhase03_Gasha01_Intro");
	public static readonly TutorialNavi TutorialPhase03_Area2_Select = new TutorialNavi("TutorialPhase03_Area2_Select");
	public static readonly TutorialNavi TutorialPhase03_Quest2_Select = new TutorialNavi("TutorialPhase03_Quest2_Select");
	public static readonly TutorialNavi TutorialPhase03_Support2_Select = new TutorialNavi("TutorialPhase03_Support2_Select");
	public static readonly TutorialNavi TutorialPhase04_Battle01_Intro = new TutorialNavi("TutorialPhase04_Battle01_Intro");
	public static readonly TutorialNavi TutorialPhase05_Medal01_Intro = new TutorialNavi("TutorialPhase05_Medal01_Intro");
	public static readonly TutorialNavi TutorialPhase05_Medal02 = new TutorialNavi("TutorialPhase05_Medal02");
	public static readonly TutorialNavi DefenseBattleMessage1 = new TutorialNavi("DefenseBattleMessage1");
	public static readonly TutorialNavi DefenseBattleMessage2 = new TutorialNavi("DefenseBattleMessage2");
	public static readonly TutorialNavi DefenseBattleMessage3 = new TutorialNavi("DefenseBattleMessage3");
	public static readonly TutorialNavi DefenseBattleMessage4 = new TutorialNavi("DefenseBattleMessage4");

	// ==========================================================================================================

	private readonly string mPath;

	private TutorialNavi(string name)
	{
		// For example, the name "DefenseBattleMessage1" gives
		// "Tutorial/Text/DefenseBattleMessage1", the one key that ShowCore uses for both Add and
		// Get.
		mPath = string.Format("Tutorial/Text/{0}", name);
	}

	/// <summary>
	/// メッセージを表示し、閉じられるまで待機する
	/// </summary>
	public IObservable<Unit> Show()
	{
		// A load error or a missing text thrown inside ShowCore reaches the subscriber as OnError,
		// not as an exception here.
		return ShowCore().ToObservable();
	}

	private IEnumerator ShowCore()
	{
		// The text is copied out of the loader so the using block can end before the wait on the
		// dialog.
		string message;
		using (var assets = new AssetLoader())
		{
			assets.Add<TextAsset>(mPath);
			assets.Load();
			while (!assets.isDone)
			{
				yield return null;
			}
			if (assets.error != null)
			{
				// Rethrown so that Get is never reached after a failed load.
				throw assets.error;
			}
			var text = assets.Get<TextAsset>(mPath) as TextAsset;
			// The as cast yields null when the asset is missing or is not a TextAsset.
			if (text == null)
			{
				throw new Exception(string.Format("Navi text {0} is not found.", mPath));
			}
			message = text.text;
		}

		// Finishes only when the navigation dialog has been closed.
		yield return TutorialController.ShowNaviMessage(message).StartAsCoroutine();
	}
}
