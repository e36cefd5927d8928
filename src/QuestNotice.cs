/*
 * Runs the one-time notice sequence on the quest screen. Init sets Ready. The next Update picks a
 * notice from Scene.context.Direction, and SetNotice either starts an effect through SetResult or
 * goes straight to the reward dialog. SetResult locks input and stops the scroll wheels, then
 * switches to Result one frame later. UpdateResult waits for a timer or for the animator to return
 * to idle, then calls SetRewardDialog. Closing the reward dialog, or having no reward, leads to
 * SetTutorial, which can show a one-time unlock dialog. Every end step sets a state that Update
 * ignores, so the Ready branch runs once per Init.
 */
using UnityEngine;
using System;
using System.Linq;
using Quest;
using Data;
using UniRx;

public class QuestNotice : MonoBehaviour
{
	public enum Notice
	{
		None,
		DefenseSuccess,
		RecaptureSuccess,
		NewAreaOpen
	}
	
	public enum State{
		None,
		Result,
		AchievementPerfect,
		Ready,
	}
	
	/// <summary>
	/// Seconds the new-area animation stays up before the sequence moves on.
	/// </summary>
	[SerializeField]
	private float ResultDisplayTime = 5f;
	
	[SerializeField]
	private Animation NewAreaOpen;

    [SerializeField]
    private Animator EffectAnimator;
	
	/// <summary>
	/// Keeps its serialized value when none of the Direction conditions in Update match.
	/// </summary>
	[SerializeField]
	private Notice NoticeNumber;
	
	[SerializeField]
	private QuestScene Scene;
	
	/// <summary>
	/// Added to the depth of every sprite under NewAreaOpen so the effect draws above other
	/// widgets.
	/// </summary>
	[SerializeField]
	private int AddDepth = 10000;
	
	[SerializeField]
	private QuestTutorialController mTutorialController;
	
	[SerializeField]
	private Collider Mask;
	
	[SerializeField]
	private GameObject RewardDialog;
	
	[SerializeField]
	private GameObject NagoyaUnlockDialog;
	
	private float mOldTime;
	
	private QuestScrollWheel[] mScrollWheels;
	
	private State mState;
	
	/// <summary>
	/// Holds the UI lock taken in SetResult until SetRewardDialog releases it.
	/// </summary>
	private IDisposable maskToken;

	public void Init()
	{
		mTutorialController.SetUp();
		mState = State.Ready;
	}
	
	// Use this for initialization
	void Awake()
	{
		// Collects every scroll wheel under the root, so each step can stop or restart them all
		// together.
		mScrollWheels = transform.root.GetComponentsInChildren<QuestScrollWheel>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		switch(mState){
		case State.Result:
			UpdateResult();
			break;
		case State.Ready:
			// DefenseStatus 1 takes priority over 2, and both take priority over a new area. The
			// new-area notice is skipped while the tutorial flag is SelectQuest1.
			if(Scene.context.Direction.DefenseStatus == 1){
				NoticeNumber = Notice.DefenseSuccess;
			}else if(Scene.context.Direction.DefenseStatus == 2){
				NoticeNumber = Notice.RecaptureSuccess;
			}else if(Scene.context.Direction.NewArea && mTutorialController.tutorialFlag != TutorialFlag.SelectQuest1){
				NoticeNumber = Notice.NewAreaOpen;
			}
			
			SetNotice();
			break;
		}
	}
	
	void SetNotice()
	{
		switch(NoticeNumber)
		{
			case Notice.None:
				SetRewardDialog();
				break;
			case Notice.DefenseSuccess:
				SetResult();
				break;
			case Notice.RecaptureSuccess:
				SetResult();
				break;
			case Notice.NewAreaOpen:
				SetResult();
				break;
			default:
				SetRewardDialog();
				break;
		}
	}
	
	void UpdateResult()
	{
		switch(NoticeNumber)
		{
			case Notice.NewAreaOpen:
				// Example: with the default 5 s, an effect started at Time.time 12.0 ends on the
				// first frame at or after 17.0.
				if((Time.time - mOldTime) >= ResultDisplayTime){
					foreach(var scrollWheel in mScrollWheels){
						scrollWheel.isScroll = true;
					}
					NewAreaOpen.gameObject.SetActive(false);
					SetRewardDialog();
				}
				break;
			
			case Notice.DefenseSuccess:
			case Notice.RecaptureSuccess:
				var stateInfo = EffectAnimator.GetCurrentAnimatorStateInfo(0);
				// The effect ends once layer 0 reports the state "Base Layer.idle".
				if(stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle")){
					foreach(var scrollWheel in mScrollWheels){
						scrollWheel.isScroll = true;
					}
					EffectAnimator.gameObject.SetActive(false);
					SetRewardDialog();
				}
				break;
		}
	}
	
	void SetRewardDialog()
	{
		// Releasing both the mask and the lock first means touch works again even when there is no
		// reward.
		Mask.gameObject.SetActive(false);
		if(maskToken != null){
			// このフレームの最初にMaskを解除する
			maskToken.Dispose();
			maskToken = null;
		}
		
		// 報酬がない場合は終了
		if(string.IsNullOrEmpty(Scene.context.Direction.AreaName)){
			SetTutorial();
			return;
		}
		
		SoundManager.Play(SoundID.SE_0004);

		foreach(var scrollWheel in mScrollWheels){
			scrollWheel.isScroll = false;
		}
		// 報酬ダイアログ表示
		var collider = CommonUI.OpenDialog(RewardDialog, () => {
			// 閉じられたらスクロール可能に
			foreach(var scrollWheel in mScrollWheels){
                scrollWheel.isScroll = true;
			}
			
			SetTutorial();
		}, true);
		
		var dialog = collider.GetComponent<QuestRewardDialog>();
		string difficult = string.Empty;
		
		// 難易度を追記（取得した区画情報を参照）
		var areaInfo = Scene.context.AreaDataList.Find( x => x.AreaID == Scene.context.Direction.AreaManagerID);
		// Areas in world 2 use their own three difficulty labels and the rest use the normal set.
		// A Difficulty outside 1 to 3, or no matching area, leaves a world 2 label unset and falls
		// back to the normal set.
		if( areaInfo is AreaData && (areaInfo as AreaData).WorldID == 2){	//	名古屋クエストは鬼難易度固定
			switch(Scene.context.Direction.Difficulty){
			case 1:
				difficult = "鬼難";
				break;
			case 2:
				difficult = "超鬼難";
				break;
			case 3:
				difficult = "絶鬼難";
				break;
			}
		}else{	//	通常クエストに含める
			switch(Scene.context.Direction.Difficulty){
				case 1:
					difficult = "通常";
					break;
				case 2:
					difficult = "困難";
					break;
				case 3:
					difficult = "鬼難";
					break;
			}
			
		}
		dialog.Init(Scene.context.Direction.AreaName,difficult,Scene.context.Direction.Description);
		
		// AchievementPerfect has no case in Update, so nothing more runs until the dialog's close
		// callback.
		mState = State.AchievementPerfect;
	}
	
	/// <summary>
	/// Sets State.None first, so Update does no more work whether or not the unlock dialog appears.
	/// </summary>
	private void SetTutorial(){
		mTutorialController.Init();
		
		mState = State.None;
		
		// Once the unlock flag is finished, the dialog never shows again.
		if(TutorialController.IsFinished(TutorialFlag.NagoyaUnlockDialog)){
			return;
		}
		
		// 名古屋が解放されていたら表示する
		if(Scene.context.AreaDataList.Any(x => x is Quest.AreaData && ((Quest.AreaData)x).WorldID == 2)){
			// One token groups the UI lock with the server request below, so a single Dispose does
			// both.
			var token = new UniRx.CompositeDisposable();
			token.Add(CommonUI.UILock());
			
			// The close callback is token.Dispose: it releases the lock and fires the finish-flag
			// request. The OK button only deactivates the dialog.
			var dialog = CommonUI.OpenDialog(NagoyaUnlockDialog, token.Dispose, true);
			
			var button = dialog.GetComponentInChildren<UIButton>();
			EventDelegate.Set(button.onClick, () => {
				// OKが押されたらダイアログを閉じてリクエストを送信
				SoundManager.Play(SoundID.SE_0002);
				dialog.gameObject.SetActive(false);
			});
			// IDispose時にリクエスト
			token.Add(UniRx.Disposable.Create(() => {
				// The loading indicator stays up until the finish-flag request emits.
				var loading = CommonUI.ShowLoadingIndicator();
				TutorialController.SendFinishFlag(TutorialFlag.NagoyaUnlockDialog).Subscribe(_ => loading.Dispose());
			}));
		}
	}
	
	void SetResult()
	{
		foreach(var scrollWheel in mScrollWheels){
			scrollWheel.ClearTouch();
			scrollWheel.isScroll = false;
		}
		
		switch(NoticeNumber)
		{
			case Notice.NewAreaOpen:
				NewAreaOpen.gameObject.SetActive(true);
				break;
			case Notice.DefenseSuccess:
                EffectAnimator.enabled = true;
                EffectAnimator.SetTrigger("DeffenseSuccess");
				break;
			case Notice.RecaptureSuccess:
                EffectAnimator.enabled = true;
                EffectAnimator.SetTrigger("RecaptureSuccess");
				break;
		}
		
		// しばらくタッチを受け付けないようにする
		Mask.gameObject.SetActive(true);
		maskToken = CommonUI.UILock();
		
		// This depth increase runs for every notice type, and again on each call, because it adds
		// to the current depth.
		var widgets = NewAreaOpen.GetComponentsInChildren<UIBasicSprite>(true);
		foreach(var widget in widgets){
			widget.depth += AddDepth;
		}
		
		mOldTime = Time.time;
		
		// NOTE: Update は全部のオブジェクトで呼び出され終わった後に呼び出されるため、ここでは1フレーム後から動き出しても良いようにまだ result にしない
		mState = State.None;
		Observable.NextFrame(FrameCountType.Update).Subscribe(_ => mState = State.Result);
	}
}
