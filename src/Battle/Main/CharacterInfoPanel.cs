/*
 * Drives one battle character panel. It binds itself to the PlayerStatus whose Id matches the
 * digit at the start of its object name, colours its sprites by that player's attribute, and
 * registers an update callback. The callback mirrors HP, strengthening level, next cost, field
 * position and sortie cooldown onto gauges, labels and tweens. It also decides whether the panel
 * looks usable, fading the character image and lit base in or out, and swapping to gray sprites
 * and a grayscale material once fully faded. Awake must run before SetDepth and StartListening,
 * and StartListening sets the list index that OnClick and OnPress use to reach the scene's player
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;

namespace Battle.Main
{
	public class CharacterInfoPanel : BattleMainListener
	{
		/// <summary>
		/// The sprite name tables are indexed by the player's Attribute. The six-entry tables use
		/// index 5 for the gray look of an unusable panel, while the five-entry tables only cover
		/// attributes 0 to 4.
		/// </summary>
		public readonly string[] FRAME_NAME = new string[6]{"battle_button_red_frame","battle_button_blue_frame","battle_button_green_frame","battle_button_yellow_frame","battle_button_violet_frame","battle_button_gray_frame"};
		public readonly string[] PANEL_BASE_OFF_NAME = new string[6]{"battle_button_red","battle_button_blue_bg","battle_button_green","battle_button_yellow","battle_button_violet","battle_button_gray_bg"};
		public readonly string[] PANEL_BASE_ON_NAME = new string[6]{"battle_button_red_on","battle_button_blue_bg_on","battle_button_green_on","battle_button_yellow_on","battle_button_violet_on","battle_button_gray_bg"};
		public readonly string[] SORTIE_ARROW_NAME = new string[5] {"battle_arrow_red","battle_arrow_blue","battle_arrow_green","battle_arrow_yellow","battle_arrow_violet"};
		public readonly string[] SORTIE_LABEL_NAME = new string[5] {"battle_taiki_red","battle_taika_blue","battle_taiki_green","battle_taiki_yellow","battle_taiki_violet"};
		public readonly string[] SKILL_FRAME_NAME = new string[5]{"battle_button_red_frame_skill","battle_button_blue_frame_skill","battle_button_green_frame_skill","battle_button_yellow_frame_skill","battle_button_violet_frame_skill"};
		/// <summary>
		/// Depth offsets are indexed by Id, so Id must be 0 to 4. The panels sit in bands 50 apart,
		/// and Id 0 gets the highest offset.
		/// </summary>
		protected readonly int [] INFOPANEL_DEPTH_BASE = new int[5]{210,160,110,60,10};
		public const string INFO_PANEL_NAME = "InfoPanel";//各々のデータ情報を管理する下の層のパネルの名前
		[SerializeField] public Gauge StrengtheningGauge;
		[SerializeField] public Gauge HpGauge;
		[SerializeField] public Gauge ReturnGauge;
		[SerializeField] public Numerics CostLabel;
		[SerializeField] public UITexture CharacterImage;
		[SerializeField] public UISprite PanelBaseOff;
		[SerializeField] public UISprite PanelBaseOn;
		[SerializeField] public GameObject PanelBaseTopEdge;
		[SerializeField] public GameObject PanelBaseLeftEdge;
		[SerializeField] public GameObject PanelBaseRightEdge;
		[SerializeField] public GameObject BestPosition;
		[SerializeField] public UISprite[] BestPlaceIcons = new UISprite[6];
		[SerializeField] public TweenAlpha[] NowPlaceIcons = new TweenAlpha[6];
		[SerializeField] public UISprite PanelFrame;
		[SerializeField] public GameObject SDCharacterParentPanel;
		public Animator SDCharacterAnimator;
		[SerializeField] public UISprite SortieArrow;
		[SerializeField] public UISprite SortieLabel;
		[SerializeField] public TweenAlpha TweenAlpha;
		[SerializeField] public UISprite CanSpecialSkillFrame;
		[SerializeField] public Material NormalMaterial;
		[SerializeField] public Material GrayScaleMaterial;
		[SerializeField] public UISprite Hilight;
		protected int mId;
		protected CharacterInfoDragDropItem mDragDropItem;
		protected UISprite[] mSprites;
		protected UITexture[] mTextures;
		protected UILabel[] mLabels;
		/// <summary>
		/// Holds the update subscription. StartListening only registers when this is empty, so
		/// repeated calls do not stack callbacks.
		/// </summary>
		protected UniRx.CompositeDisposable mEventResources=new UniRx.CompositeDisposable();
		protected UITexture mInfoPanelTexture;
		/// <summary>
		/// The callback sets these fade flags in in/out pairs and clears each one when its target
		/// alpha is reached.
		/// </summary>
		protected bool mDoFadeInBasePanel;
		protected bool mDoFadeOutBasePanel;
		protected bool mDoFadeInCharacterImage;
		protected bool mDoFadeOutCharacterImage;
		protected float mTotalSlideY=0;
		protected bool mIsTapping = false;
		protected CharacterInfoDragDropItem.DragMode mLastDragMode;
		/// <summary>
		/// Index into BattleMainScene.PlayerStatusList, copied from the matched player's ListId. It
		/// stays 0 until StartListening finds a match.
		/// </summary>
		protected int mPlayerListId;




		/// <summary>IDの値を取得します</summary>
		public int Id {
			get { return mId; }
		}


		/// <summary>ドラッグアンドドロップ機能スクリプトへの参照を取得します</summary>
		public CharacterInfoDragDropItem DragDropItem {
			get { return mDragDropItem; }
		}


		/// <summary>位置を取得します</summary>
		public Vector3 Position {
			get { return transform.position; }
		}


		/// <summary>プレイヤー情報管理用リストに登録されたIDを取得します</summary>
		public int PlayerListId {
			get { return mPlayerListId; }
		}

		public CharacterInfoDragDropItem.DragMode LastDragMode {
			get { return mLastDragMode; }
			set { mLastDragMode = value; }
		}
		/// <summary>パネルを初期化します</summary>
		public void Awake()
		{
			// The first character of the object name must be a digit; a name starting with 3 gives
			// Id 3, and int.Parse throws otherwise.
			mId = int.Parse(transform.name.Substring(0, 1));
			mDragDropItem = transform.GetComponent<CharacterInfoDragDropItem>();
			mInfoPanelTexture = transform.Find(INFO_PANEL_NAME).transform.GetComponent<UITexture>();
			// The strengthening gauge counts levels up to 5, the same cap OnClick and the glow
			// test use.
			StrengtheningGauge.Max = 5;
			ReturnGauge.Max = 1;
		}


		/// <summary>下層の子要素の階層を正しく表示するように再設定する関数</summary>
		public void SetDepth()
		{
			// The true argument collects inactive children too. The offset is added to existing
			// depths, so every call shifts them again; for example, Id 1 turns a sprite at depth 3
			// into 163.
			mSprites = GetComponentsInChildren<UISprite>(true);
			mTextures = GetComponentsInChildren<UITexture>(true);
			mLabels = GetComponentsInChildren<UILabel>(true);

			foreach (UISprite sprite in mSprites)
			{
				sprite.depth += INFOPANEL_DEPTH_BASE[Id];
			}
		
			foreach (UITexture texture in mTextures)
			{
				texture.depth += INFOPANEL_DEPTH_BASE[Id];
			}

			foreach (UILabel label in mLabels)
			{
				label.depth += INFOPANEL_DEPTH_BASE[Id];
			}
		}


		
		public void StartListening()
		{
			// Linear search by Id. If no player has this panel's Id, playerInfo stays null and the
			// panel destroys itself below.
			PlayerStatus playerInfo = null;
			List<PlayerStatus> list = BattleMainScene.Instance.PlayerStatusList;
			
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Id == mId)
				{
					playerInfo = list[i];
					mPlayerListId = playerInfo.ListId;
					break;
				}
			}
			if (mEventResources.Count == 0 )
			{
				if (playerInfo != null)
				{
					int attr = playerInfo.Attribute;

					// Attribute indexes all six tables here, so it must be 0 to 4.
					PanelBaseOff.spriteName = PANEL_BASE_OFF_NAME[attr];
					PanelBaseOn.spriteName = PANEL_BASE_ON_NAME[attr];
					PanelFrame.spriteName = FRAME_NAME[attr];
					SortieArrow.spriteName = SORTIE_ARROW_NAME[attr];
					SortieLabel.spriteName = SORTIE_LABEL_NAME[attr];
					CanSpecialSkillFrame.spriteName = SKILL_FRAME_NAME[attr];
					CharacterImage.mainTexture = playerInfo.PanelIcon;

					UISprite basePanelOnSprite = PanelBaseOn;
					UITexture characterTexture = CharacterImage.GetComponent<UITexture>();
				    TweenAlpha sortieLabelTweenAlpha = SortieLabel.GetComponent<TweenAlpha>();

					// These hold the last values written to the widgets and are captured by the
					// callback. Starting at -1 forces the first run to write everything; later
					// runs only touch a widget when its value changes.
					int strength = -1;
					int hpMax = -1;
					int hp    = -1;
					int cost  = -1;

					// A nonzero MatchPosition entry shows the best-place icon for that slot, so
					// MatchPosition must not be longer than the six icons.
					for(int j = 0; j < playerInfo.MatchPosition.Length; j ++)
					{
						if(playerInfo.MatchPosition[j]!=0)
							BestPlaceIcons[j].alpha = 1;
						else
							BestPlaceIcons[j].alpha = 0;
					}
					//インスタンス取得時にボタンが休止状態なら、再開可能な残りの時間ををゲージで表示する
					if(!playerInfo.CanSortie && !playerInfo.IsOnField)
					{
						// The gauge shows elapsed cooldown: with CanSortieInterval 10 and
						// ReturnCount 4 it reads 6 of 10.
						ReturnGauge.SetValue(playerInfo.CanSortieInterval - (playerInfo.ReturnCount),
						                          playerInfo.CanSortieInterval);
					}

					StartListening(
						(BattleMainScene main) => {
							//HP
							int _HpMax = (int)playerInfo.MaxHp;
						
							if (_HpMax != hpMax)
							{
								HpGauge.Max = _HpMax;
								hpMax = _HpMax;
							}

							int _Hp = (int)playerInfo.Hp;


							if(_Hp!=hp)
							{
								HpGauge.Current = _Hp;
								hp = _Hp;
							}
							// HP colour bands: a ratio of 0.5 or more gives the normal bar, 0.2 up
							// to 0.5 gives yellow, and below that red; 60 of 200 is 0.3, so
							// yellow. hpMax was just updated above, so it equals the current
							// MaxHp.
							if((float)_Hp/(float)hpMax >= 0.5f)
							{
								HpGauge.BarSprite.spriteName = "battle_gauge_hp_bar";
							}
							else if((float)_Hp/(float)hpMax >= 0.2f)
							{
								HpGauge.BarSprite.spriteName = "battle_gauge_hp_bar_yellow";
							}
							else
							{
								HpGauge.BarSprite.spriteName = "battle_gauge_hp_bar_red";
							}

							//SpeSkill
							int _StrengthLevel = playerInfo.StrengthLevel;
						
							if (_StrengthLevel != strength)
							{
								StrengtheningGauge.Current = _StrengthLevel;
								strength = _StrengthLevel;
							}

						
							if(playerInfo.IsOnField)
							{
								// From here on, _StrengthLevel is reused to hold the cost of the
								// next action: the strengthening cost at the current level when on
								// the field, otherwise the sortie cost.
								_StrengthLevel = playerInfo.GetStrengtheningCost(playerInfo.StrengthLevel);
							}
							else
							{
								_StrengthLevel = playerInfo.SortieCost;
							}

						
							//cost
							if (_StrengthLevel != cost)
							{
								CostLabel.Text = _StrengthLevel.ToString();
								cost = _StrengthLevel;
							}
						
							// The special-skill glow needs strength level 5, the unit on the field
							// and points strictly above the cost. It also requires no sortie lock,
							// no enemy jump and no special-skill effect block.
							if( playerInfo.StrengthLevel == 5    && 
							    playerInfo.IsOnField == true     && 
							    _StrengthLevel < main.SummonPoints && 
								main.IsLockSortie == false && 
								main.IsJumpingEnemy == false &&
							    !main.IsBlockSpecialSkillEffect)
							{
								TweenAlpha.to = 1;//光る演出
							}
							else 
							{
								TweenAlpha.to = 0;
							}

							EnemyStatus f_Enemy = main.FieldEnemy;
							bool check = false;
							// check becomes true when the UI is not blocked and either no enemy is
							// on the field or that enemy is not jumping.
							if(main.IsBlockUI==false)
							{
								if(f_Enemy != null)
								{
									if(!main.IsJumpingEnemy)
									{
										check = true; 
									}
								}
								else
								{
									check = true;
								}
							}
							//CanSortieに戻ったときのインターバル演出
							if(playerInfo.CanSortie == false && 
							   main.IsJumpingEnemy == false &&
							   main.IsLockAction == false && 
							   main.FieldEnemy != null &&
							   main.GameStatus == BattleMainScene.GameState.ON_GAME)
							{
								// The cooldown only counts down while a field enemy exists and is
								// not jumping, actions are unlocked and the game is running, so
								// locks and other game states freeze it.
								playerInfo.ReturnCount -= Time.deltaTime;
								ReturnGauge.SetValue(playerInfo.CanSortieInterval - (playerInfo.ReturnCount),
								                          playerInfo.CanSortieInterval);
							}
							
							if(playerInfo.ReturnCount <= 0 && ReturnGauge.Current != 0)
							{
								// Once the count runs out, zeroing both bounds empties the return
								// gauge. The Current check limits this to a single write.
								ReturnGauge.Max = ReturnGauge.Current = 0;
							}
						

							TweenAlpha tween;
							for(int i=0;i<6;i++)
							{
								tween = NowPlaceIcons[i];
							
								// Each position icon uses its tween target as its state. A slot
								// aiming at 0 starts a ping-pong to 1 when the unit stands on that
								// position. A slot aiming at 1 fades out once when the unit leaves
								// the field or moves elsewhere.
								if(tween.to == 0 && playerInfo.IsOnField == true && playerInfo.PositionId == i)
								{
									tween = TweenAlpha.Begin(tween.gameObject, tween.duration , 1);
									tween.style = UITweener.Style.PingPong;
								}
								else if(tween.to == 1)
								{
									if(playerInfo.IsOnField == false || playerInfo.PositionId != i)
									{
										tween = TweenAlpha.Begin(tween.gameObject, tween.duration, 0);
										tween.style = UITweener.Style.Once;
									}
								}
							
							}

							// The panel looks usable when the next action costs no more than the
							// summon points, the unit may sortie, check holds, the game is running
							// and sortie is not locked.
							if( _StrengthLevel <= main.SummonPoints && 
								playerInfo.CanSortie == true &&
								check &&
							    main.GameStatus == BattleMainScene.GameState.ON_GAME &&
							    !main.IsLockSortie)
							{
								// The arrow's active state keeps the label tween from restarting
								// on every run. The arrow shows only for units waiting off the
								// field.
								if(playerInfo.IsOnField == false && SortieArrow.gameObject.activeSelf == false)
								{
									//出す演出
									SortieArrow.gameObject.SetActive(true);
									sortieLabelTweenAlpha = TweenAlpha.Begin(SortieLabel.gameObject, sortieLabelTweenAlpha.duration, 1);
								}
								else if(playerInfo.IsOnField == true && SortieArrow.gameObject.activeSelf == true)
								{
									//消す演出
									SortieArrow.gameObject.SetActive(false);
									sortieLabelTweenAlpha = TweenAlpha.Begin(SortieLabel.gameObject, sortieLabelTweenAlpha.duration, 0);
								}
								if(characterTexture.alpha < 1)
								{
									mDoFadeInCharacterImage = true;
									mDoFadeOutCharacterImage = false;
								}
								if(basePanelOnSprite.alpha < 1)
								{
									mDoFadeInBasePanel = true;
									mDoFadeOutBasePanel = false;
	
									// Restores the attribute sprites and the normal material that
									// the gray fade-out replaced.
									PanelBaseOff.spriteName = PANEL_BASE_OFF_NAME[attr];
									PanelBaseOn.spriteName = PANEL_BASE_ON_NAME[attr];
									PanelFrame.spriteName = FRAME_NAME[attr];

									characterTexture.material = NormalMaterial;
								}
							}
							else
							{
								//ここで消えていた光る演出を消す
								if(SortieArrow.gameObject.activeSelf == true)
								{
									SortieArrow.gameObject.SetActive(false);
									sortieLabelTweenAlpha = TweenAlpha.Begin(SortieLabel.gameObject, sortieLabelTweenAlpha.duration, 0);
								}
								if(characterTexture.alpha > 0.0f)
								{
									mDoFadeInCharacterImage = false;
									mDoFadeOutCharacterImage = true;
								}
								if(basePanelOnSprite.alpha > 0.0f)
								{
									mDoFadeInBasePanel = false;
									mDoFadeOutBasePanel = true;
								}
							}

							if(mDoFadeInCharacterImage)
							{
								// Fades move at 12 alpha per second, so a full fade from 0 to 1
								// takes about 0.083 s. The character image only dims to 0.33,
								// while the lit base goes down to 0.
								characterTexture.alpha += 12f*Time.deltaTime;
								if(1f <= characterTexture.alpha)//フェードインで最大まで
								{
									characterTexture.alpha = 1;
									mDoFadeInCharacterImage = false;
								}
							}
							if(mDoFadeOutCharacterImage)
							{
								characterTexture.alpha -= 12f*Time.deltaTime;
								if(characterTexture.alpha <= 0.33f)//フェードアウトで0.33まで
								{
									characterTexture.alpha = 0.33f;
									mDoFadeOutCharacterImage = false;
								}
							}
							if(mDoFadeInBasePanel)
							{
								basePanelOnSprite.alpha += 12f*Time.deltaTime;
								if(1f <= basePanelOnSprite.alpha)//フェードインで最大まで
								{
									basePanelOnSprite.alpha = 1;
									mDoFadeInBasePanel = false;
								}
							}
							if(mDoFadeOutBasePanel)
							{
								basePanelOnSprite.alpha -= 12f*Time.deltaTime;
								if(basePanelOnSprite.alpha <= 0f)//フェードアウトで0まで
								{
									basePanelOnSprite.alpha = 0f;
									// Only a fully faded base switches to the gray entries at
									// index 5 and the grayscale image; the fade-in branch above
									// undoes this.
									PanelBaseOff.spriteName = PANEL_BASE_OFF_NAME[5]; // グレー
									PanelBaseOn.spriteName = PANEL_BASE_ON_NAME[5];   // グレー
									PanelFrame.spriteName = FRAME_NAME[5];            // グレー
									characterTexture.material = GrayScaleMaterial;
									mDoFadeOutBasePanel = false;
								}
							}
						}
					).AddTo(mEventResources);
				}
				else
				{
					// No player exists for this Id, so the panel removes itself.
					Destroy(gameObject);
				}
			}
		}
		public void StopListening(){}
		public void OnDestroy()
		{
			// Disposing the composite ends the update callback.
			mEventResources.Dispose();
			mEventResources.Clear();
		}
		public void Dispose()
		{
			// Same teardown as OnDestroy, for callers that release the panel directly.
			mEventResources.Dispose();
			mEventResources.Clear();
		}

		protected void OnClick()
		{
			// Uses the list index stored by StartListening, so it relies on that call having found
			// a player.
			int listID = mPlayerListId;
			
			BattleMainScene main = BattleMainScene.Instance;
			PlayerStatus info = main.PlayerStatusList[listID];

			if(info.IsOnField)
			{
				// Below level 5 a tap strengthens the unit, and at level 5 it requests the special
				// skill. A tap on a unit off the field does nothing here.
				if(info.StrengthLevel < 5)
				{
					//強化
					main.LevelUpStrength(listID);
				}
				else
				{
					//必殺
					main.RequestSpecialSkill(listID);
				}
			}
		}

		protected void OnPress()
		{
			// Flips on every call, so calls alternate between press and release. On press the
			// highlight is hidden only when the unit's action could go ahead; on release it is
			// shown again.
			mIsTapping = !mIsTapping;
			
			if(mIsTapping == true)
			{
				int listID = mPlayerListId;
				
				BattleMainScene main = BattleMainScene.Instance;
				PlayerStatus info = main.PlayerStatusList[listID];
				int needpt = 0;

				//強化
				if(info.IsOnField)
				{
					needpt = info.GetStrengtheningCost( info.StrengthLevel);
				}
				//交代
				else
				{
					needpt = info.SortieCost;
				}

				// Only units on the field pass this test, so needpt matters only as a
				// strengthening cost here. A drag in progress also keeps the highlight.
				if(main.IsBlockUI==false && 
				   main.GameStatus == BattleMainScene.GameState.ON_GAME &&
				   info.IsOnField == true  &&
				   !main.IsLockAction && 
				   !main.IsJumpingEnemy &&
				   needpt <= main.SummonPoints && 
				   CharacterInfoDragDropItem.IsDragDrop == false)
				{
				
					Hilight.enabled = false;
				}
			}
			else
			{
				Hilight.enabled = true;
			}
		}
	}
}
