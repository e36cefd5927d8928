/*
 * Awake publishes AppInfo and the server paths, then starts a coroutine that loads the startup
 * note, common UI, SmartBeat and notification scenes in order and waits for immersive mode. Under
 * a UI lock it repeats the game version check until it succeeds, switching to the server paths it
 * returns when a url comes back. It then tags SmartBeat with the environment and device data,
 * starts Partytrack only when no redirect happened, and marks the note scene as boot-initialized.
 */
using UnityEngine;
using System.Collections;
using UniRx;

using SmartBeat;
using WebAPI;
using WebAPI.Gen;

public class BootScene : MonoBehaviour
{
	public AppInfo appInfo;
	
	void Awake()
	{
		AppInfo.info = appInfo;
		WebAPIConf.ServerPath = appInfo.APIServer;
		WebAPIConf.StorageServerPath = appInfo.S3Server;

		Boot();
	}

	void Boot()
	{
		Debug.Log(string.Format("Version={0}", this.appInfo.version));

		MainThreadDispatcher.StartCoroutine(BootRoutine());
	}

	IEnumerator BootRoutine()
	{

		//起動告知画面を表示
		yield return Application.LoadLevelAdditiveAsync("StartupNotesScene");

		// Looked up right after its scene loads; the routine sets its BootInited flag as the last
		// step.
		StartupNoteScene noteScene = GameObject.FindObjectOfType<StartupNoteScene>();
			
		yield return Application.LoadLevelAdditiveAsync("CommonUI");
		
		// イマーシブモードへの移行を待機する
		var immersive = GameObject.FindObjectOfType<ImmersiveModeEnabler>();
		// Polls once per frame until the ImmersiveModeEnabler component is enabled.
		while (!immersive.enabled) {
			yield return null;
		}
		
		yield return Application.LoadLevelAdditiveAsync("SmartBeat");
		
		yield return Application.LoadLevelAdditiveAsync("NotificationManager");
		
		bool redirectReviewServer = false;
		
		using( CommonUI.UILock() ){

			bool checkDone = false;
			while(!checkDone)
			{
				// Platform code sent with the check: 0 for Android, 1 for iPhone, 2 for anything
				// else.
				int platform_type = Application.platform==RuntimePlatform.Android         ? 0
									: Application.platform==RuntimePlatform.IPhonePlayer    ? 1
						      : 2;
			
				var api = new CheckGameVersion(appInfo.version, platform_type);
				/* クライアントサーバのバージョンチェックだけは強制実行する */
				WebAPIController.forceDisableVersionCheck = true;
				// The forced flag is set only around this call and cleared as soon as it
				// completes.
				api.Call();
				while (!api.isDone) yield return null;
				WebAPIController.forceDisableVersionCheck = false;
				if (api.error == null) {
					Debug.Log(string.Format("CheckGameVersion result url={0}, path={1}", api.result.url, api.result.path));
					
					// アップデート情報を取得して、URLが返された場合は審査用サーバにリダイレクトする
					if(!string.IsNullOrEmpty(api.result.url) &&  api.result.url.StartsWith("ht" )){
						// A url beginning with "ht" switches both server paths to the returned url
						// and path, with trailing slashes removed.
						redirectReviewServer = true;
						WebAPIConf.ServerPath = api.result.url.TrimEnd(new []{'/'});
						WebAPIConf.StorageServerPath = api.result.path.TrimEnd(new []{'/'});
					}
					
					// 正常にレスポンスを取得できた場合のみ以下を実行
					checkDone = true;
				}
				else {
					// On error the check retries after one second with no limit, keeping the UI
					// lock held the whole time.
					yield return new WaitForSeconds(1.0f);
				}
			}
		}
		
		if(redirectReviewServer){
			SmartBeat.SmartBeat.addExtraData("Enviroment", "REVIEW");
		}
		else{
			SmartBeat.SmartBeat.addExtraData("Enviroment", "RELEASE");
		}

		// SmartBeatに渡しておくデータの追加
		SmartBeat.SmartBeat.addExtraData("Application.genuine", Application.genuine.ToString());
		SmartBeat.SmartBeat.addExtraData("SystemInfo.deviceModel", SystemInfo.deviceModel);
		SmartBeat.SmartBeat.addExtraData("SystemInfo.systemMemorySize", SystemInfo.systemMemorySize.ToString());
		SmartBeat.SmartBeat.addExtraData("SystemInfo.graphicsDeviceName", SystemInfo.graphicsDeviceName);
		SmartBeat.SmartBeat.addExtraData("SystemInfo.graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
		SmartBeat.SmartBeat.addExtraData("SystemInfo.graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString());
		SmartBeat.SmartBeat.addExtraData("SystemInfo.supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString());
		
		// 鯖がリダイレクトされた場合はここでパートトラックを開始しない
		if(!redirectReviewServer){
			Debug.Log("[android]Partytrack.start");
			Partytrack.start(0, "PARTYTRACK_APP_KEY");
		}
		
		// Set last, after every scene load, the version check and the reporting setup.
		noteScene.BootInited = true;
	}
}
