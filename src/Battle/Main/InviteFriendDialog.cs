/*
 * Shows a supporter's profile in a modal panel and, on request, sends that supporter a friend
 * request and reports the result in a message dialog. DrawSupporterStatus must run first, because
 * it stores the SupporterStatus from which CallGen later takes the player id. The invite button
 * starts CallGen once. CallGen waits for the request, then opens either the completion dialog or
 * one of six Set* dialogs chosen by error code. Each of these dialogs has a button that destroys
 * this panel. While a dialog is enabled, an empty back-button callback stays registered, and it is
 * disposed when the dialog is disabled or this object is destroyed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using WebAPI;
using WebAPI.Gen;
using Data;
using Data.Gen;

namespace Battle.Main
{
    public class InviteFriendDialog : MonoBehaviour
    {
		protected bool mInviteFlag = false;
		public Transform ModalCover;
        public bool InviteFlag
        {
            get { return mInviteFlag; }
        }

		[SerializeField]
		GameObject MessageDialogPrefab;
		
		[SerializeField]
		string FriendPendingCaption;
		[SerializeField]
		[Multiline]
		private string FriendPendingMessage;
		[SerializeField]
		string FriendFellowCaption;
		[SerializeField]
		[Multiline]
		private string FriendFellowMessage;
		[SerializeField]
		string FriendApplicationLimitCaption;
		[SerializeField]
		[Multiline]
		private string FriendApplicationLimitMessage;
		[SerializeField]
		string ApplicationCompletionCaption;
		[SerializeField]
		[Multiline]
		private string ApplicationCompletionMessagge;
		[SerializeField]
		string ApprovalPendingLimitCaption;
		[SerializeField]
		[Multiline]
		private string ApprovalPendingLimitMessage;
		[SerializeField]
		string MyFriendLimitCaption;
		[SerializeField]
		[Multiline]
		private string MyFriendLimitMessage;
		[SerializeField]
		string OpponentFriendLimitCaption;
		[SerializeField]
		[Multiline]
		private string OpponentFriendLimitMessage;
		[SerializeField]
		string YesButtonName;
		
		[SerializeField]
		UILabel SuppoterName;
		[SerializeField]
		UILabel SuppoterLevel;
		[SerializeField]
		UILabel SuppoterGrade;
		[SerializeField]
		UISprite SuppoterGradeIcon;
		[SerializeField]
		UILabel SpecialSkillName;
		[SerializeField]
		UILabel SpecialSkillLevel;
		[SerializeField]
		UILabel SpecialSkillDescription;
		[SerializeField]
		UILabel CharaExpLabel;
		[SerializeField]
		UILabel NowExpLabel;
		
		[SerializeField]
		GameObject InviteObject;
		
		[SerializeField]
		GameObject FriendObject;

		[SerializeField]
		GameObject CardIconPrefab;
		
		protected SupporterStatus mSupporterStatus;
		
        /// <summary>
        /// Set by the first invite click and never cleared here, so after it both the invite and
        /// skip buttons ignore clicks for the life of this panel.
        /// </summary>
        protected bool isCalledGen;

        /// <summary>
        /// Holds the back-button registration of the success dialog, so OnDestroy can dispose it if
        /// the panel is destroyed while CallGen is still waiting on that dialog.
        /// </summary>
        private IDisposable mBackButtonHandle;

        /// <summary>
        /// True after an error that was passed to SceneManager.ErrorHandler, false after success,
        /// and unchanged when one of the six handled error codes opens its own dialog.
        /// </summary>
        protected bool mIsException = false;
        public bool IsException
        {
            get { return mIsException; }
        }
        /// <summary>
        /// Fills the panel from supporterStatus. The level, skill level and both exp labels use
        /// their current text as the format string, so each must already hold a {0} placeholder.
        /// iconTextures is not read.
        /// </summary>
        public void DrawSupporterStatus(SupporterStatus supporterStatus, Dictionary<int, Texture2D> iconTextures, int supportPoint,int totalCardExp  ){
			// This panel's cover is set to depth 1, while each result dialog's cover is set to
			// depth 0.
			ModalCover.gameObject.SetActive(true);
			ModalCover.gameObject.GetComponent<UIWidget>().depth = 1;

			// Exactly one of the friend and invite sections is visible, chosen by IsFriend.
			FriendObject.gameObject.SetActive(supporterStatus.IsFriend);
			InviteObject.gameObject.SetActive(!supporterStatus.IsFriend);

			mSupporterStatus = supporterStatus;

			SuppoterName.text = supporterStatus.Name;
		 	SuppoterLevel.text = string.Format(SuppoterLevel.text, supporterStatus.Level.ToString());

			int grade = supporterStatus.Grade;
			SuppoterGrade.text = MasterData.Get<MstGrade>(grade.ToString()).mgr_name;
			// The sprite name is the grade minus 401000, padded to two digits: grade 401003 gives
			// rank_icon_03. MakePixelPerfect then resizes the sprite to match the new image.
			SuppoterGradeIcon.spriteName = string.Format("rank_icon_{0:00}", grade-401000);

			SuppoterGradeIcon.MakePixelPerfect();
			CharaExpLabel.text = string.Format(CharaExpLabel.text, supportPoint);
			NowExpLabel.text = string.Format(NowExpLabel.text, totalCardExp);

			MstCardInfo mstSupportCard = MasterData.Get<MstCardInfo>(supporterStatus.CardId);

			// Skill level 2, 3 or 4 picks the matching skill id, and any other level, 1 included,
			// keeps the first. For example, level 3 reads mci_specialskill3_id.
			uint specialSkillId = mstSupportCard.mci_specialskill1_id;
			switch(supporterStatus.CardSpecialSkillLevel){
			case 2:
				specialSkillId = mstSupportCard.mci_specialskill2_id;
				break;
			case 3:
				specialSkillId = mstSupportCard.mci_specialskill3_id;
				break;
			case 4:
				specialSkillId = mstSupportCard.mci_specialskill4_id;
				break;

			}
			MstSpecialSkill mstSpecialSkill = MasterData.Get<MstSpecialSkill>(specialSkillId.ToString());

			SpecialSkillName.text = mstSpecialSkill.mss_name;
			SpecialSkillLevel.text = string.Format(SpecialSkillLevel.text,supporterStatus.CardSpecialSkillLevel);
			SpecialSkillDescription.text = mstSpecialSkill.mss_text;

			string id = supporterStatus.CardId;
		    MstCardInfo mstCardInfo = MasterData.Get<MstCardInfo>(id.ToString());
			// The depths are set on the CharacterCardIcon of CardIconPrefab. They rise from 207
			// for the background to 212 for the TypeFrame child, with the icon, frame, rarity and
			// type markers in between.
			CharacterCardIcon cardIcon = CardIconPrefab.GetComponent<CharacterCardIcon>();
			//背景と枠が見えないので深度をあげてみる
			cardIcon.Background.depth = 207;
			cardIcon.Icon.depth = 208;
			cardIcon.Frame.depth = 209;
			cardIcon.Rarity.depth = 210;
			cardIcon.Type.depth = 210;
			cardIcon.TypeFront1.depth = 211;
			cardIcon.TypeFront2.depth = 211;
			cardIcon.TypeSide1.depth = 211;
			cardIcon.TypeSide2.depth = 211;
			cardIcon.TypeBehind1.depth = 211;
			cardIcon.TypeBehind2.depth = 211;
			// TypeFrame is not a field of CharacterCardIcon, so it is found by name among the
			// children, and that child must exist under the icon.
			GameObject typeFrame = GameObjectEx.FindChildRecursively(cardIcon.gameObject, "TypeFrame");
			UISprite frameSprite = typeFrame.GetComponent<UISprite>();
			frameSprite.depth = 212;

			cardIcon.SetCard(mstCardInfo, supporterStatus.FaceIcon);
		}

        /// <summary>
        /// The flag is set before the coroutine starts, so repeated taps cannot send the request
        /// twice.
        /// </summary>
        public void OnClickInviteButton()
        {
            if ( !isCalledGen )
            {
                isCalledGen = true;
                SoundManager.Play( SoundID.SE_0002, false, 2 );
                
                StartCoroutine( CallGen() );
            }
        }
        
        /// <summary>
        /// Skipping is refused once a request has started, so the panel stays open until a result
        /// dialog's button closes it.
        /// </summary>
        public void OnClickSkipButton()
        {
            if ( !isCalledGen )
            {
                SoundManager.Play( SoundID.SE_0003, false, 2 );
                
                Close();                
            }          
        }

        /// <summary>
        /// Used as the button action of every result dialog. Destroying this object also stops
        /// CallGen if it is still running, and Unity then calls OnDestroy.
        /// </summary>
        public void Close()
        {
            Destroy( gameObject );          
        }

        private void OnDestroy()
        {
            // Only the success path in CallGen stores a handle here, because the error dialogs
            // dispose their own registrations.
            if ( mBackButtonHandle != null )
            {
                mBackButtonHandle.Dispose();
                mBackButtonHandle = null;
            }
        }

        // APIを呼出す
        private IEnumerator CallGen()
        {
			FriendManager gen = new FriendManager(mSupporterStatus.PlayerId, 1);

            // The loading indicator is disposed only after the request reports isDone, which is
            // checked once per frame.
            using( CommonUI.ShowLoadingIndicator( false ) )
            {
				gen.checkCrossDateLine = false;
                gen.Call();

                while ( !gen.isDone )
                {
                    yield return null;
                }       
            }

            // The six known error codes each open their own dialog. Other codes, and errors that
            // are not WebAPIException, go to SceneManager.ErrorHandler and set mIsException.
            if ( null != gen.error )
            {
                System.Exception error = gen.error;
				if( error is WebAPIException ){

					int errorCode = (error as WebAPIException).ErrorCode;
					switch(errorCode){
						case 91202://フレンド申請中
							SetFriendPending();
							break;
						case 91203://フレンド申請中(申請相手からの申請)
							SetFriendFellow();
							break;
						// Codes 91207 to 91210 open the own-limit, opponent-limit,
						// application-limit and approval-pending-limit dialogs in that order.
						case 91207:
							SetMyFriendLimit();
							break;
						case 91208:
							SetOpponentFriendLimit();
							break;
						case 91209:
							SetFriendApplicationLimit();
							break;
						case 91210:
							SetApprovalPendingLimit();
							break;
						default:
							SceneManager.ErrorHandler( gen.error );
							mIsException = true;
							break;
					}
				}else{
					SceneManager.ErrorHandler( gen.error );
					mIsException = true;
				}
            }
            else
            {
							MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
							dialog.ModalCover.gameObject.SetActive(true);
							dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
				
							dialog.SetMessage(ApplicationCompletionCaption, ApplicationCompletionMessagge);
							dialog.AddButton(YesButtonName, Close, "bule");

							mIsException = false;

							// The handle is stored in the field, so OnDestroy can dispose it if
							// Close destroys this object before the using block ends.
							using (mBackButtonHandle = CommonUI.BackButton.AddCallback(() => { }, false))
							{
								while (dialog.enabled)
								{
										yield return null;
								}
							}
							// Cleared after the using block has disposed the handle, so OnDestroy
							// does not dispose it a second time.
							mBackButtonHandle = null;
            }
        }
		/// <summary>
		/// Opens its dialog without waiting for it. Every Set* method follows this pattern with its
		/// own caption and message.
		/// </summary>
		private void SetFriendPending(){
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			dialog.ModalCover.gameObject.SetActive(true);
			dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
			
			dialog.SetMessage(FriendPendingCaption, FriendPendingMessage);
			dialog.AddButton(YesButtonName, Close, "bule");
			
			// Return followed by Never emits the back-button handle but never completes, so the
			// handle sits in the buffer. The buffer's boundary fires on the first frame in which
			// dialog.enabled is false. The buffered handle is then flattened out and disposed,
			// which releases the registration without a coroutine.
			Observable.Return(CommonUI.BackButton.AddCallback(() => { }, false))
				.Concat(Observable.Never<IDisposable>())
				.Buffer(Observable.EveryUpdate().SkipWhile(_ => dialog.enabled).Take(1))
				.SelectMany(xs => xs)
				.Subscribe(x => x.Dispose());
		}
		/// <summary>
		/// Shown for error code 91203.
		/// </summary>
		private void SetFriendFellow(){
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			dialog.ModalCover.gameObject.SetActive(true);
			dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
			
			dialog.SetMessage(FriendFellowCaption, FriendFellowMessage);
			dialog.AddButton(YesButtonName, Close, "bule");
			
			Observable.Return(CommonUI.BackButton.AddCallback(() => { }, false))
				.Concat(Observable.Never<IDisposable>())
				.Buffer(Observable.EveryUpdate().SkipWhile(_ => dialog.enabled).Take(1))
				.SelectMany(xs => xs)
				.Subscribe(x => x.Dispose());
		}
		/// <summary>
		/// Shown for error code 91209.
		/// </summary>
		private void SetFriendApplicationLimit(){
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			dialog.ModalCover.gameObject.SetActive(true);
			dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
			
			dialog.SetMessage(FriendApplicationLimitCaption, FriendApplicationLimitMessage);
			dialog.AddButton(YesButtonName, Close, "bule");
			
			Observable.Return(CommonUI.BackButton.AddCallback(() => { }, false))
				.Concat(Observable.Never<IDisposable>())
				.Buffer(Observable.EveryUpdate().SkipWhile(_ => dialog.enabled).Take(1))
				.SelectMany(xs => xs)
				.Subscribe(x => x.Dispose());
		}

		/// <summary>
		/// Shown for error code 91210.
		/// </summary>
		private void SetApprovalPendingLimit(){
			
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			dialog.ModalCover.gameObject.SetActive(true);
			dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
			
			dialog.SetMessage(ApprovalPendingLimitCaption, ApprovalPendingLimitMessage);
			dialog.AddButton(YesButtonName, Close, "bule");
			
			Observable.Return(CommonUI.BackButton.AddCallback(() => { }, false))
				.Concat(Observable.Never<IDisposable>())
				.Buffer(Observable.EveryUpdate().SkipWhile(_ => dialog.enabled).Take(1))
				.SelectMany(xs => xs)
				.Subscribe(x => x.Dispose());

		}
		/// <summary>
		/// Shown for error code 91207.
		/// </summary>
		private void SetMyFriendLimit(){
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			dialog.ModalCover.gameObject.SetActive(true);
			dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
			
			dialog.SetMessage(MyFriendLimitCaption, MyFriendLimitMessage);
			dialog.AddButton(YesButtonName, Close, "bule");
			
			Observable.Return(CommonUI.BackButton.AddCallback(() => { }, false))
				.Concat(Observable.Never<IDisposable>())
				.Buffer(Observable.EveryUpdate().SkipWhile(_ => dialog.enabled).Take(1))
				.SelectMany(xs => xs)
				.Subscribe(x => x.Dispose());

		}
		/// <summary>
		/// Shown for error code 91208.
		/// </summary>
		private void SetOpponentFriendLimit(){
			MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
			dialog.ModalCover.gameObject.SetActive(true);
			dialog.ModalCover.gameObject.GetComponent<UIWidget>().depth = 0;
			
			dialog.SetMessage(OpponentFriendLimitCaption, OpponentFriendLimitMessage);
			dialog.AddButton(YesButtonName, Close, "bule");
			
			Observable.Return(CommonUI.BackButton.AddCallback(() => { }, false))
				.Concat(Observable.Never<IDisposable>())
				.Buffer(Observable.EveryUpdate().SkipWhile(_ => dialog.enabled).Take(1))
				.SelectMany(xs => xs)
				.Subscribe(x => x.Dispose());
			
		}
    }
}
