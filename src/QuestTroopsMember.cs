/*
 * One party member's card in the quest troop view. SetCard fills the stat labels, level, cost,
 * captain mark and an icon cloned from a template, or shows only a blank background for an empty
 * slot. Once SetAttack turns flashing on, Update switches every CHANGE_SPAN seconds between the
 * base values and boosted values taken from the doping item. The labels fade out over FADE_SPAN
 * and the other set fades in over the next FADE_SPAN. Clicking a filled slot opens the card's
 * detail scene.
 */
using Data;
using Data.Gen;
using Player = Data.Player;
using UnityEngine;
using WebAPI.Gen;

public class QuestTroopsMember : MonoBehaviour
{
	/// <summary>
	/// Seconds for each half of a switch; a full switch takes twice this.
	/// </summary>
	private const float FADE_SPAN = 0.5f;
	private const float CHANGE_SPAN = 3.0f;
	
	public enum AttackUp
	{
		None,
		Small,
		Large,
		Maximum
	}
	
	[SerializeField]
	private UILabel HPValue;

	[SerializeField]
	private UILabel AttackValue;

	[SerializeField]
	private UILabel DefenseValue;

	[SerializeField]
	private UILabel RecoverValue;
	
	[SerializeField]
	private UILabel Level;
	
	[SerializeField]
	private UILabel Cost;
	
	[SerializeField]
	private GameObject Captain;
	
	[SerializeField]
	private int AttackUpSmall;
	
	[SerializeField]
	private int AttackUpLarge;
	
	[SerializeField]
	private int AttackUpMaximum;
		
	[SerializeField]
	private GameObject CardIconPrefab;
	
	[SerializeField]
	private GameObject Background;

	private uint mBaseHitpoint;
	private uint mBaseAttack;
	private uint mBaseDefense;
	private uint mBaseRecover;
	
	/// <summary>
	/// The attack label's color captured in Awake, used for the base values. Boosted values are
	/// shown in red.
	/// </summary>
	private Color mDefalutColor;
	
	private Player.Card mMember;
	
	private QuestConfirm mConfirm;
	
	private bool mIsFlash;
	
	/// <summary>
	/// true while base values are shown; fadeTime is 0 when no fade is running.
	/// </summary>
	private bool isInitValue = true;
	private float fadeTime = 0;
	private float openTime;
	
	public void SetCard(bool isCaptain, Player.Card member, QuestFlashing flashing, QuestScene scene, QuestConfirm confirm)
	{
		mMember = member;
		mConfirm = confirm;
		
		// A null member shows only the background, and OnClick and SetAttack ignore the slot from
		// then on.
		if( mMember == null ){
			HPValue.gameObject.SetActive(false);
			AttackValue.gameObject.SetActive(false);
			DefenseValue.gameObject.SetActive(false);
			RecoverValue.gameObject.SetActive(false);
			Level.gameObject.SetActive(false);
			Cost.gameObject.SetActive(false);
			Captain.gameObject.SetActive(false);
			Background.gameObject.SetActive(true);
			return;
		}
		
		Background.gameObject.SetActive(false);

		mBaseHitpoint = member.GetHitpoint();
		mBaseAttack = member.GetAttack();
		mBaseDefense = member.GetDefense();
		mBaseRecover = member.GetRecover();
		HPValue.text = mBaseHitpoint.ToString();
		AttackValue.text = mBaseAttack.ToString();
		DefenseValue.text = mBaseDefense.ToString();
		RecoverValue.text = mBaseRecover.ToString();
		Level.text = RankingScene.GetCardLevelLabel(member.Level, member.MaxLevel, member.GetMaster().mcs_limitlevel);
		
		var card = member.GetInfo();
		var texture = scene.context.Assets[card.GetIconPath()] as Texture;
		Cost.text = card.mci_teamcost.ToString();
		Captain.SetActive(isCaptain);
		// The template is active only while cloning, so the icon comes out active and the template
		// stays hidden.
		CardIconPrefab.SetActive(true);
		var cardIcon = NGUITools.AddChild(gameObject, CardIconPrefab);  // add Child して
		cardIcon.transform.localPosition = CardIconPrefab.transform.localPosition;  // 座標移動
		CardIconPrefab.SetActive(false);                                             // 見えないようにしておく
		cardIcon.GetComponent<CharacterCardIcon>().SetCard(card, texture);
	}	
	
	public void OnClick()
	{
		if( mMember == null )
			return;
		
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(mMember);
	}
	
	void Awake(){
		mDefalutColor = AttackValue.color;
	}
	
	void Update(){
		if(mIsFlash){
			UpdateValues();		
		}
	}
	
	/// <summary>
	/// Example: SetAttackUp at time 10 sets openTime to 10. At 13 the delta reaches 3, so
	/// isInitValue turns false, openTime becomes 13 and fadeTime becomes 13, starting the fade on
	/// the next frame.
	/// </summary>
	void UpdateValues(){
		bool befoeValue = isInitValue;
		float delta = RealTime.time - openTime;
		if(delta >= CHANGE_SPAN){
			isInitValue = !isInitValue;
			openTime = RealTime.time;
		}
		UpdateFade();
		if(isInitValue == befoeValue){
			return;
		}
		fadeTime = RealTime.time;
	}
	
	/// <summary>
	/// Continuing the example: from 13 to 13.5 the base values fade out, and from 13.5 to 14 the
	/// boosted values fade in. At 14 fadeTime goes back to 0.
	/// </summary>
	void UpdateFade(){
		if(fadeTime == 0){
			return;
		}
		float delta = RealTime.time - fadeTime;
		float alpha = 0;
		if(delta < FADE_SPAN){
			// The first half fades out the set that was showing before the switch, which is the
			// opposite of the one isInitValue now points to.
			alpha = CharacterGrowMeterButton.easeLinear(delta, 1.0f, -1.0f, FADE_SPAN);
			if(isInitValue){
				SetAlphaMax(alpha);
			}else{
				SetAlphaInit(alpha);
			}
		}else if(delta < FADE_SPAN * 2){
			// The second half fades in the set that isInitValue now points to.
			alpha = CharacterGrowMeterButton.easeLinear(delta - FADE_SPAN, 0.0f, 1.0f, FADE_SPAN);
			if(isInitValue){
				SetAlphaInit(alpha);
			}else{
				SetAlphaMax(alpha);
			}
		}else{
			fadeTime = 0;
			return;
		}
	}
	
	void SetAlphaInit(float a){
		AttackValue.text = mBaseAttack.ToString();
		DefenseValue.text = mBaseDefense.ToString();
		RecoverValue.text = mBaseRecover.ToString();
		SetColor(AttackValue, mDefalutColor, a);
		SetColor(DefenseValue, mDefalutColor, a);
		SetColor(RecoverValue, mDefalutColor, a);
		SetAlpha(AttackValue, a);
		SetAlpha(DefenseValue, a);
		SetAlpha(RecoverValue, a);		
	}
	
	/// <summary>
	/// The item is found from the confirm screen's doping ID. Each stat becomes its base value
	/// times mi_param divided by 100, truncated: base 1200 with mi_param 150 shows 1800.
	/// </summary>
	void SetAlphaMax(float a){
		var key =this.mConfirm.dopingId;
		var target = MasterData.Get<MstItem>( key.ToString());
		AttackValue.text = ((int)(mBaseAttack * target.mi_param / 100f)).ToString();
		DefenseValue.text = ((int)(mBaseDefense * target.mi_param / 100f)).ToString();
		RecoverValue.text = ((int)(mBaseRecover * target.mi_param / 100f)).ToString();
		SetColor(AttackValue, Color.red, a);
		SetColor(DefenseValue, Color.red, a);
		SetColor(RecoverValue, Color.red, a);
		SetAlpha(AttackValue, a);
		SetAlpha(DefenseValue, a);
		SetAlpha(RecoverValue, a);		
	}
	
    static void SetAlpha(UIWidget label, float a){
        var color = label.color;
        color.a = a;
        label.color = color;		
	}
	
    static void SetColor(UIWidget label, Color color, float a){
		var newcolor = color;
        newcolor.a = a;
        label.color = newcolor;		
	}
	
	/// <summary>
	/// None shows the base values at full opacity and stops flashing. The three boost levels all
	/// restart the same cycle.
	/// </summary>
	public void SetAttack(AttackUp attackUp){
		if(mMember == null){
			return;
		}
		switch(attackUp){
		case AttackUp.None:		
			SetAlphaInit(1.0f);
			mIsFlash = false;
			break;
		case AttackUp.Small:
			SetAttackUp(AttackUpSmall);
			break;
		case AttackUp.Large:
			SetAttackUp(AttackUpLarge);
			break;
		case AttackUp.Maximum:
			SetAttackUp(AttackUpMaximum);
			break;
		}
	}
	
	/// <summary>
	/// Starts the cycle on base values with no fade running, so the first switch comes CHANGE_SPAN
	/// seconds later.
	/// </summary>
	void SetAttackUp(int value){
		fadeTime = 0;
		isInitValue = true;
		openTime = RealTime.time;
		mIsFlash = true;
	}
}
