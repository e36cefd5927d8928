/*
 * Message box built in code. SetMessage fills the caption and body. Each AddButton call clones the
 * button prefab into a grid, sets its label and its sprites from a color name, and hooks a click
 * that plays a sound and runs the given action. AddButton closes the dialog before running the
 * action, while AddButtonStillOpen leaves it open. Close destroys the dialog object.
 */
using UnityEngine;
using System;

public class MessageDialog : MonoBehaviour
{
    public UILabel CaptionLabel;
    public UILabel MessageLabel;
    public UIGrid ButtonsContainer;
    public GameObject ButtonPrefab;

    public Transform ModalCover;

    public void SetMessage(string caption, string message)
    {
        CaptionLabel.text = caption;
        MessageLabel.text = message;
    }
    
    /// <summary>
    /// color selects the sprites button_m_{color} and button_m_{color}_on, so the default gives
    /// button_m_bule; only "red" plays SE_0003, and any other color plays SE_0002.
    /// </summary>
    public void AddButton(string text, Action action, string color = "bule")
    {
        var addButton = NGUITools.AddChild(ButtonsContainer.gameObject, ButtonPrefab);
        addButton.gameObject.SetActive(true);
        // The name uses the child count after the clone is added, so the first button in an empty
        // container is Button01 and the second is Button02.
        addButton.name = string.Format("Button{0:00}", ButtonsContainer.transform.childCount);

        var label = addButton.GetComponentInChildren<UILabel>();
        label.text = text;
        // Labels of five or more characters switch to free resizing; shorter labels keep the
        // prefab's overflow setting.
        if (text.Length >= 5)
        {
            label.overflowMethod = UILabel.Overflow.ResizeFreely;
        }
        
        var button = addButton.GetComponent<UIButton>();
        button.normalSprite = string.Format("button_m_{0}", color);
        button.pressedSprite = string.Format("button_m_{0}_on", color);
        
        EventDelegate.Add(button.onClick, () => {
            if (color == "red")
            {
                SoundManager.Play(SoundID.SE_0003, false, 2);
            }
            else
            {
                SoundManager.Play(SoundID.SE_0002, false, 2);
            }
            
            // Close runs before the action, and Unity's Destroy takes effect at the end of the
            // frame, so the action still runs on a live object.
            Close();

            if (action != null)
            {
                action();
            }
        });

        // Reposition lays out the grid again so that the new button takes its place among the
        // others.
        ButtonsContainer.Reposition();
    }

    public void AddButtonStillOpen(string text, Action action, string color = "bule")
    {
        var addButton = NGUITools.AddChild(ButtonsContainer.gameObject, ButtonPrefab);
        addButton.gameObject.SetActive(true);
        addButton.name = string.Format("Button{0:00}", ButtonsContainer.transform.childCount);
        
        var label = addButton.GetComponentInChildren<UILabel>();
        label.text = text;
        if (text.Length >= 5)
        {
            label.overflowMethod = UILabel.Overflow.ResizeFreely;
        }
        
        var button = addButton.GetComponent<UIButton>();
        button.normalSprite = string.Format("button_m_{0}", color);
        button.pressedSprite = string.Format("button_m_{0}_on", color);
        
        EventDelegate.Add(button.onClick, () => {
            if (color == "red")
            {
                SoundManager.Play(SoundID.SE_0003, false, 2);
            }
            else
            {
                SoundManager.Play(SoundID.SE_0002, false, 2);
            }

            if (action != null)
            {
                action();
            }
        });
        
        ButtonsContainer.Reposition();
    }
    
    public void Close()
    {
        // Unity's overloaded null check makes a call on an already destroyed dialog return without
        // calling Destroy again.
        if (this == null || gameObject == null)
        {
            return;
        }

        Destroy(gameObject);
    }
}
