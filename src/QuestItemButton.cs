/*
 * Turns a UI button into a slot that shows or hides an item and swaps its sprite between a frame
 * and the sprite it started with. Awake records the starting sprite and atlas so that
 * SetActive(false) can restore them, so SetActive needs Awake to have run first. Taps and long
 * presses arrive by name through SendMessage, and the names match QuestLongPress's defaults. A tap
 * releases a shown item or asks the owner to add one, and a long press keeps a caption and message
 * dialog open until release.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UIButton))]
public class QuestItemButton:MonoBehaviour {
    [SerializeField]
    private GameObject Item;
    [SerializeField]
    private GameObject MessageDialogPrefab;
    [SerializeField]
    private UIAtlas FrameAtlas;
    private string Caption;
    private string Message;
    private string FrameSpriteName = "item_frame";
    private bool mIsActive;
    private MessageDialog mMessageDialog;
    private UISprite mSprite;
    private UIButton mButton;
    private UIAtlas mDefaultAltas;
    private string mDefaultSpriteName;
    private Action mOnAddItem;
    private Action mOnReleaseItem;
    public bool isActive {
        get
        {
            return mIsActive;
        }
    }
    public GameObject item {
        get
        {
            return Item;
        }
    }
    /// <summary>
    /// All four button states get the same sprite name, so the look does not change on hover, press
    /// or disable.
    /// </summary>
    public void SetActive(bool isActive) {
        mIsActive = isActive;
        Item.SetActive(isActive);
        if (isActive)
        {
            mSprite.spriteName = FrameSpriteName;
            mSprite.atlas = FrameAtlas;
            mButton.normalSprite = FrameSpriteName;
            mButton.disabledSprite = FrameSpriteName;
            mButton.pressedSprite = FrameSpriteName;
            mButton.hoverSprite = FrameSpriteName;
        }
        else 
        {
            mSprite.spriteName = mDefaultSpriteName;
            mSprite.atlas = mDefaultAltas;
            mButton.normalSprite = mDefaultSpriteName;
            mButton.disabledSprite = mDefaultSpriteName;
            mButton.pressedSprite = mDefaultSpriteName;
            mButton.hoverSprite = mDefaultSpriteName;
        }
    }
    private void Awake() {
        mSprite = GetComponent<UISprite>();
        mButton = GetComponent<UIButton>();
        mDefaultAltas = mSprite.atlas;
        mDefaultSpriteName = mSprite.spriteName;
    }
    public void SetMessage(string caption, string message)
    {
        Caption = caption;
        Message = message;
    }
    public void SetEvent(Action onAddItem, Action onReleaseItem) {
        mOnAddItem = onAddItem;
        mOnReleaseItem = onReleaseItem;
    }
    private void OnNormalTap() 
    {
        // An inactive slot does not activate itself here; it only calls mOnAddItem, and either
        // callback may be null.
        if (mIsActive) 
        {
            SetActive(false);
            if(mOnReleaseItem != null)
            {
                mOnReleaseItem();
            }
        }
        else
        {
            if(mOnAddItem != null)
            {
                mOnAddItem();
            }
        }
    }
    private void OnLongClick()
    {
        SoundManager.Play(SoundID.SE_0004, false, 2);
        mMessageDialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
        mMessageDialog.SetMessage(Caption, Message);
    }
    private void OnLongRelease()
    {
        SoundManager.Play(SoundID.SE_0003, false, 2);
        // Closes the dialog stored by OnLongClick, so a long click must have come first.
        mMessageDialog.Close();
    }
}
