using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// What the talk scene plays and where it goes afterwards. PreLoad reads the scenario script
/// (an XML TextAsset at ScriptPath) and loads every background, character and voice it names
/// into assets; TalkScene calls CallChangeScene when the talk is over.
/// </summary>
public class TalkSceneContext : ISceneContext
{
	/// <summary>
	/// The prologue of the tutorial, played when no other script is set.
	/// </summary>
	public const string TutorialPrologueScriptPath = "Tutorial/Text/TutorialPrologueScenarioScript";

	private string mScriptPath = TutorialPrologueScriptPath;
	private Action mChangeScene;

	/// <summary>
	/// Setting a script other than the tutorial prologue makes it an ordinary talk.
	/// </summary>
	public string ScriptPath
	{
		get { return mScriptPath; }
		set
		{
			mScriptPath = value;
			TutorialScript = value == TutorialPrologueScriptPath;
		}
	}

	/// <summary>
	/// True for the tutorial prologue, which holds the name input: TalkScene skips to it until
	/// the name is registered, and past it afterwards.
	/// </summary>
	public bool TutorialScript { get; private set; }

	public TalkScenario.TalkScenarioScript ScenarioScript { get; private set; }

	public AssetLoader assets { get; private set; }

	public TalkSceneContext()
	{
		TutorialScript = true;
	}

	public void SetNextScene<TContext>(string nextScene, TContext context, bool showLongLoading)
		where TContext : ISceneContext
	{
		mChangeScene = () => SceneManager.ChangeScene<TContext>(nextScene, context, showLongLoading);
	}

	/// <summary>
	/// Goes to the scene given to SetNextScene (none when it was not called).
	/// </summary>
	public void CallChangeScene()
	{
		if (mChangeScene != null)
		{
			mChangeScene();
		}
	}

	public IEnumerator PreLoad()
	{
		if (assets != null)
		{
			assets.Dispose();
		}
		assets = new AssetLoader();

		// スクリプト読み込み
		assets.Add<TextAsset>(ScriptPath);
		assets.Load();
		while (!assets.isDone)
		{
			yield return null;
		}
		if (assets.error != null)
		{
			throw assets.error;
		}
		var script = assets.Get<TextAsset>(ScriptPath) as TextAsset;
		if (script == null)
		{
			throw new Exception(string.Format("Talk script {0} is not found.", ScriptPath));
		}
		ScenarioScript = new TalkScenario.TalkScenarioScript(script.text);

		// 背景・キャラクター・ボイス読み込み
		assets.Add(ScenarioScript.Elements
			.Select(x => x.GetResourcePath())
			.Where(x => !string.IsNullOrEmpty(x))
			.ToArray());
		assets.Load();
		while (!assets.isDone)
		{
			yield return null;
		}
		if (assets.error != null)
		{
			throw assets.error;
		}
	}
}
