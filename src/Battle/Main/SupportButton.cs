/*
 * Shows the supporter's face icon and whether its skill can be used. The icon is grayed and an
 * inoperable overlay shown when actions are blocked, points fall short or the skill was already
 * used. With no supporter the button shows an unselected state.
 */
using System;
using UnityEngine;
using UniRx;
namespace Battle.Main
{
	public class SupportButton : BattleMainListener
	{
		[SerializeField] public UISprite InoperablePanel;
		[SerializeField] public UISprite CostSprite;
		[SerializeField] public Numerics CostLabel;
		[SerializeField] public UITexture FaceIcon;
		[SerializeField] public UISprite InoperableText;
		[SerializeField] public UISprite UnSelection;
		[SerializeField] public Material NormalMaterial;
		[SerializeField] public Material GrayScaleMaterial;

		protected bool mIsPushedButton;
		protected UIButton mButton;
		protected UniRx.CompositeDisposable mEventResources=new UniRx.CompositeDisposable();
		public bool IsPushedButton 
		{
			get {return mIsPushedButton;}
			// Only true changes the visuals, showing the overlay and graying the icon; false just
			// stores the flag.
			set {
				if(value == true)
				{
					InoperablePanel.gameObject.SetActive(value);
					InoperableText.gameObject.SetActive(value);
					FaceIcon.material = value ? GrayScaleMaterial : NormalMaterial;
				}
				mIsPushedButton = value;
			}
		}
		public void Awake()
		{
			mButton = transform.GetComponent<UIButton>();
		}
		public IDisposable StartListening(SupporterStatus supporterInfo)
		{
			InoperablePanel.gameObject.SetActive(false);
			InoperableText.gameObject.SetActive(false);
			
			// Takes the used flag from the scene, so a skill that was already used keeps the
			// button gray from the start.
			IsPushedButton = BattleMainScene.Instance.IsUsedSupportSkill;
			
			if(supporterInfo != null)
			{
				FaceIcon.mainTexture = supporterInfo.FaceIcon;
				// The icon starts gray; the callback switches it to the normal material once the
				// skill is affordable and actions are open.
				FaceIcon.material = GrayScaleMaterial;

			}
			else
			{
				//フェイスアイコン無し
				UnSelection.gameObject.SetActive(true);
				CostSprite.gameObject.SetActive(false);
				CostLabel.gameObject.SetActive(false);
				mButton.isEnabled = true;
				InoperablePanel.gameObject.SetActive(true);
				InoperableText.gameObject.SetActive(true);
			}
			
			return StartListening(
				(BattleMainScene main) => {
					
					// Nothing updates without a supporter or after the button is pushed, so those
					// states stay as they were set.
					if (supporterInfo != null && !IsPushedButton)
					{
						bool onEnable = 
							!main.IsJumpingEnemy && 
								main.GameStatus == BattleMainScene.GameState.ON_GAME &&
								main.IsLockAction == false;
						if(onEnable)
						{
							InoperableText.gameObject.SetActive(false);
							
							// Affordable means SkillCost is at or below the current summon points.
							if(supporterInfo.SkillCost <= main.SummonPoints)
							{
								InoperablePanel.gameObject.SetActive(false);
								FaceIcon.material = NormalMaterial;
									main.EnebleSupportButtonMask();
							}
							else
							{
								InoperablePanel.gameObject.SetActive(true);
								FaceIcon.material = GrayScaleMaterial;

							}
						}
						else
						{
							InoperablePanel.gameObject.SetActive(true);
							InoperableText.gameObject.SetActive(true);
							FaceIcon.material = GrayScaleMaterial;

						}
					}
				}
			).AddTo(mEventResources);
		}
		
		
		/// <summary>ボタンのラベルに表示するコストを変更します</summary>
		public void SetCost(int cost)
		{
			CostLabel.Text = cost.ToString();
		}
		
		public void OnDestroy()
		{
			mEventResources.Dispose();
			mEventResources.Clear();
		}
	}
	
}
