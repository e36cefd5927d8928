/*
 * Plays the limit-break result after the CardLimitBreak request has been issued.
 * LimitBreakMovieSceneContext lists the assets this scene needs: the card image, plus the skill
 * cut-in and voice when the skill level rose. Init copies the result into PlayerData, sets the
 * animator's branch flags and starts MovieRoutine. MovieRoutine steps through animator states, and
 * screen taps pushed through onTapSubject drive each step. The success, skill-unlock and failure
 * paths each end with a voice and a return to LimitBreakScene for the same base card.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using Data.Gen;

public class LimitBreakMovieSceneContext : CharacterSceneContextBase
{
	public Data.Player.Card baseCard;
	public WebAPI.Gen.CardLimitBreak api;

    private string[] requireAssets;

    public LimitBreakMovieSceneContext(CharacterSceneContextBase prev)
	{
		this.InheritAssetsFrom(prev);
	}

    /// <summary>
    /// Computed on first read and cached. baseCard and api are not set by the constructor, so they
    /// must be assigned before anything reads this.
    /// </summary>
    protected override string[] RequireAssets
    {
        get
        {
            if (requireAssets == null)
            {
                requireAssets = GetRequireAssets();
            }
            return requireAssets;
		}
	}

    private string[] GetRequireAssets()
    {
		var info = baseCard.GetInfo();
		var assets = new List<string>();
		assets.Add(info.GetImagePath());

		// Same test as isSkillOpen in the scene, so the cut-in and voice loaded here are the ones
		// Init fetches.
		if (api.result.diff_special_skill_level > 0)
		{
			assets.Add(info.GetSkillCutinPath());
			// skill voice
			var skill = baseCard.GetSkillInfo(api.result.result_card_data.special_skill_level);
			if (skill != null && !string.IsNullOrEmpty(skill.mss_voice_key))
			{
				assets.Add(skill.GetVoicePath());
			}
		}
        return assets.ToArray();
    }
}

public class LimitBreakMovieScene : MonoBehaviour, IScene, IScene<LimitBreakMovieSceneContext>
{
	public Animator LimitBreakAnimator;
	public UITexture CardTexture;
	public Transform CutinParent;
	public UILabel SkillLabel;
	public UIButton ScreenButton;
	public UILabel BeforeLevel;
    public UILabel AfterLevel;

	private LimitBreakMovieSceneContext mContext;

	/// <summary>
	/// Each wait subscribes with Take(1) inside a using block. A tap during that wait fires the
	/// step once, and taps made while nothing is subscribed are dropped.
	/// </summary>
	private Subject<Unit> onTapSubject;

	private Animator mCutinAnimator;

	private bool isSkillOpen;  // スキル開放
	private bool isSuccess;  // 限界突破成功

	private MstSpecialSkill skill;
	private AudioClip skillClip;

	public void SetContext(LimitBreakMovieSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.Footer.gameObject.SetActive(false);

		// ApplyData formats the before-level text before overwriting the stored card. If baseCard
		// is the same object as PlayerData.Card[card_id], BeforeLevel still shows the old values.
		ApplyData();

		onTapSubject = new Subject<Unit>();
		// Set replaces any existing onClick handlers with this one.
		EventDelegate.Set(ScreenButton.onClick, () => OnTapScreen());

		isSkillOpen = mContext.api.result.diff_special_skill_level > 0;
		// Success means the skill level or the max level rose. With both diffs at 0, MovieRoutine
		// takes the failure path.
		isSuccess = isSkillOpen || mContext.api.result.diff_max_level > 0;

		var baseInfo = mContext.baseCard.GetInfo();

        // set image
        CardTexture.mainTexture = mContext.Get(baseInfo.GetImagePath()) as Texture;

		if (isSkillOpen)
		{
			// スキルカットイン
			mCutinAnimator = NGUITools.AddChild(
				CutinParent.gameObject,
				mContext.Get(baseInfo.GetSkillCutinPath()) as GameObject).GetComponent<Animator>();

			// Puts the cut-in on its parent's layer so it renders with the rest of the screen.
			NGUITools.SetChildLayer(mCutinAnimator.transform, CutinParent.gameObject.layer);

			skill = mContext.baseCard.GetSkillInfo(mContext.api.result.result_card_data.special_skill_level);

			SkillLabel.text = skill.mss_text;
			if (!string.IsNullOrEmpty(skill.mss_voice_key))
			{
				skillClip = mContext.Get(skill.GetVoicePath()) as AudioClip;
			}
		}

		// These bools choose the controller's branch. They are set before MovieRoutine starts
		// waiting on states.
		LimitBreakAnimator.SetBool("SkillOpen", isSkillOpen);
		LimitBreakAnimator.SetBool("Success", isSuccess);

		// Started as its own coroutine, so Init finishes at once while the sequence keeps running.
		StartCoroutine(MovieRoutine());
		yield break;
	}

	void ApplyData()
	{
		var result = mContext.api.result.result_card_data;

		BeforeLevel.text = string.Format("最大Lv.{0}/{1}", mContext.baseCard.Level, mContext.baseCard.MaxLevel);
		AfterLevel.text = string.Format("{0}/{1}", result.level, result.max_level);

		var card = PlayerData.Card[result.card_id];
		card.Exp = result.exp;
		card.Level = result.level;
		card.MaxLevel = result.max_level;
		card.SkillLevel = result.special_skill_level;

		// Spent material cards are taken out of the player's card collection.
		foreach (var c in mContext.api.result.result_material_card_list)
		{
			PlayerData.Card.Remove(c);
		}

		// Gold is replaced with the server's total, not reduced locally.
		PlayerData.Status.Gold = mContext.api.result.total_gold;
	}

	IEnumerator MovieRoutine()
	{
		if (!isSuccess)
		{
			// 失敗演出
			yield return StartCoroutine(FailureRoutine());
			yield break;
		}

		// 枠出現待ち
		using (onTapSubject.Take(1).Subscribe(_ => {
			LimitBreakAnimator.Play("LimitBreakSuccess", 0);
		}))
		{
			// Waits until layer 0 is in LimitBreakSuccess; the first tap during the wait plays
			// that state. Leaving the using block drops that subscription, so later taps do not
			// replay it.
			yield return WaitForState(LimitBreakAnimator, "LimitBreakSuccess", 0).StartAsCoroutine();
		}

		// SE 立ち絵出現
		SoundManager.Play(SoundID.SE_0011);

		using (onTapSubject.Take(1).Subscribe(_ => {
			LimitBreakAnimator.SetTrigger("TapScreen");
		}))
		{
			// tap待ち
			yield return WaitForState(LimitBreakAnimator, "Waiting", 0).StartAsCoroutine();
			// Without a skill unlock, the frame closing to End finishes the sequence. Otherwise
			// the animator goes on to SkillOpen for the cut-in.
			if (!isSkillOpen)
			{
				// 枠消え待ち
				yield return WaitForState(LimitBreakAnimator, "End", 0).StartAsCoroutine();
			}
			else
			{
				// カットイン待ち
				yield return WaitForState(LimitBreakAnimator, "SkillOpen", 0).StartAsCoroutine();
			}
		}

		if (isSkillOpen == false)
		{
			//　音声
			SoundManager.Play(SystemVoiceID.v_006_007_002);
			BackScene();
			yield break;
		}

        // SE スキルカットイン
        SoundManager.Play(SoundID.SE_0013);

		// スキル発動cv
		if (skillClip != null) SoundManager.Play(skillClip);

		// スキルカットイン発動
		mCutinAnimator.SetTrigger("Cutin" + mContext.api.result.result_card_data.special_skill_level);
		yield return null; // 1frameまたがないと最初に再生されているモーションの終了を先に拾ってしまう
		// The cut-in stays up until one more tap.
		yield return onTapSubject.Take(1).StartAsCoroutine();

        // ボイス 戻る
        SoundManager.Play(SystemVoiceID.v_006_007_002);
        BackScene();
	}

	/// <summary>
	/// Failure path: a tap shows the failure frame, a second tap sets TapScreen, and after End the
	/// scene returns.
	/// </summary>
	IEnumerator FailureRoutine()
	{
		// tap待ち 枠出現
		using (onTapSubject.Take(1).Subscribe(_ => {
			LimitBreakAnimator.Play("LimitBreakFailure", 0);
		}))
		{
			yield return WaitForState(LimitBreakAnimator, "LimitBreakFailure", 0).StartAsCoroutine();
		}
		SoundManager.Play(SoundID.SE_0012);
		// A separate tap is needed here, after the failure SE.
		yield return onTapSubject.Take(1).StartAsCoroutine();


		// tap待ち 突破失敗
		LimitBreakAnimator.SetTrigger("TapScreen");
		yield return WaitForState(LimitBreakAnimator, "End", 0).StartAsCoroutine();

        // ボイス 戻る(失敗時)
        SoundManager.Play(SystemVoiceID.v_006_007_003);
        // select baseに戻る
        BackScene();
	}

	/// <summary>
	/// Emits once, then completes, when the layer's current state has the given name. StartWith
	/// reads the state when this method is called, and every later frame is checked too. If the
	/// state is never reached, it never completes.
	/// </summary>
	IObservable<Unit> WaitForState(Animator animator, string name, int layer)
	{
		return Observable.EveryUpdate()
		                 .Select(_ => animator.GetCurrentAnimatorStateInfo(layer))
		                 .StartWith(animator.GetCurrentAnimatorStateInfo(layer))
		                 .SkipWhile(x => !x.IsName(name))
		                 .Take(1)
		                 .Select(_ => Unit.Default);
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		// Restores the header and footer that Init hid.
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.Footer.gameObject.SetActive(true);
		mContext.Dispose();
		yield break;
	}

	public void OnTapScreen()
	{
		onTapSubject.OnNext(Unit.Default);
	}

	void BackScene()
	{
		// Passing null gives the next context an empty material list, so the materials just used
		// are not carried back.
		var context = new LimitBreakSceneContext(mContext, mContext.baseCard, null);
	    SceneManager.ChangeScene("LimitBreakScene", context);
	}
}
