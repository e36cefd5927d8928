/*
 * Confirms and sends a stone exchange request through a dialog that shows the player's current
 * stone count. A tap on a gray button only plays a different sound; otherwise it opens the dialog,
 * and Yes runs the ExchangeStone request. A not-enough-stones error opens a shortage dialog with a
 * shop button, and returning from the shop reopens the confirmation. On success the new stone
 * total is stored and the quest scene reloads with a fresh context, and the scroll wheel is
 * stopped while a dialog is open.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIButton))]
public class QuestVampireMakie:MonoBehaviour {
    private const int NotEnoughStonesErrorCode = 90303;
    [SerializeField]
    private string Title;
    [SerializeField]
    private GameObject MessageDialogPrefab;
    [SerializeField]
    [Multiline]
    private string Message;
    [SerializeField]
    private string YesName;
    [SerializeField]
    private string NoName;
    [SerializeField]
    private string UnitName;
    [SerializeField]
    private string ShopName;
    [SerializeField]
    private QuestScrollWheel ScrollWheel;
    [SerializeField]
    private string GraySpriteName;
    [SerializeField]
    [Multiline]
    private string ShortageMessage;
    private string mNormalSpriteName;
    private UIButton mButton;

    public void OnClick()
    {
        // The gray state is read back from normalSprite, so after SetGray(true) a tap does nothing
        // but play the sound.
        if (mButton.normalSprite == GraySpriteName)
        {
            SoundManager.Play(SoundID.SE_0007, false, 2);
        }
        else
        {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            SetStoneDialog();
        }
    }

    public void SetGray(bool isEnable)
    {
        if (isEnable)
        {
            SetSpriteName(GraySpriteName);
        }
        else
        {
            SetSpriteName(mNormalSpriteName);
        }
    }
    void Awake()
    {
        mButton = GetComponent<UIButton>();

        // SetGray needs Awake to have run, since mButton and the normal sprite name are set only
        // here.
        mNormalSpriteName = mButton.normalSprite;
    }
    void OnYes()
    {
        StartCoroutine(CallGen());
    }

    void OnShop()
    {
        StonePurchaseScene.Open(() => 
        {
            // The quest root is hidden while the purchase screen is open. Its close callback shows
            // the root again and reopens the confirmation, which reads PlayerData.Status.Stones
            // afresh.
            transform.root.gameObject.SetActive(false);
        }
        , () => 
        {
            transform.root.gameObject.SetActive(true);
            SetStoneDialog();
        });
    }
    private void SetSpriteName(string spriteName)
    {
        mButton.normalSprite = spriteName;
        mButton.hoverSprite = spriteName;
        mButton.pressedSprite = spriteName;
        mButton.disabledSprite = spriteName;
    }
    private void SetStoneDialog()
    {
        // Scrolling stays off until No is pressed or, after a shortage, the shortage dialog's
        // callback runs; on success the scene changes instead.
        ScrollWheel.isScroll = false;
        MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, null, true).GetComponent<MessageDialog>();
        // The count is joined between Message and UnitName with no spacing added.
        string message = Message + PlayerData.Status.Stones + UnitName;
        dialog.SetMessage(Title, message);
        dialog.AddButton(NoName, () => 
        {
            ScrollWheel.isScroll = true;
        }, "red");
        dialog.AddButton(YesName, OnYes, "bule");
    }
    private IEnumerator CallGen () {
        // The loading indicator stays up for the whole request and is removed when the using block
        // ends, on any path.
        using (CommonUI.ShowLoadingIndicator(false)) {
            // gen
            var gen = new WebAPI.Gen.ExchangeStone(5, 1);
            gen.Call();
            while (!gen.isDone) yield return null;

            // error
            if (gen.error != null) {
                var e = gen.error;
                if (e is WebAPI.WebAPIException) {
                    var errorCode = (e as WebAPI.WebAPIException).ErrorCode;
                    switch (errorCode) {
                    // Only this error code gets the shortage dialog; every other code, and any
                    // error that is not a WebAPIException, goes to SceneManager.ErrorHandler.
                    case NotEnoughStonesErrorCode:
                        {
                            MessageDialog dialog = CommonUI.OpenDialog(MessageDialogPrefab, () => 
                            {
                                ScrollWheel.isScroll = true;
                            }, true).GetComponent<MessageDialog>();
                            dialog.SetMessage(Title, ShortageMessage);
                            dialog.AddButton(NoName, null, "red");
                            dialog.AddButton(ShopName, OnShop, "bule");

							break;
						}
						default:
							SceneManager.ErrorHandler(gen.error);
							break;
					}
				} else {
					SceneManager.ErrorHandler(gen.error);
				}

				// 応答
			} else {
				WebAPI.Gen.ExchangeStone.ExchangeStoneResponse result = gen.result;
				// The local stone count is overwritten with the server's total before the quest
				// scene reloads.
				PlayerData.Status.Stones = result.total_stones;
				SceneManager.ChangeScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), false);
			}
		}
	}
}
