/*
 * Shows the same before/after stat display as the level-up dialog and reuses that dialog's
 * coloring helper; the grow scene opens it when the card's level has reached its maximum.
 * SetCurrent must run before SetNew so that the old values are in place for the comparison. Open
 * records the scene that opened it and registers OnClose with CommonUI, so closing the dialog
 * sends the player back through CharacterGrowScene.GoBack.
 */
using UnityEngine;

public class CharacterGrowMaxLevelDialog : MonoBehaviour {

    [SerializeField] private UILabel currentLevel;
    [SerializeField] private UILabel newLevel;
    [SerializeField] private UILabel currentHp;
    [SerializeField] private UILabel newHp;
    [SerializeField] private UILabel currentAttack;
    [SerializeField] private UILabel newAttack;
    [SerializeField] private UILabel currentDefense;
    [SerializeField] private UILabel newDefense;
    [SerializeField] private UILabel currentRecovery;
    [SerializeField] private UILabel newRecovery;
    [SerializeField] private UILabel currentCooperation;
    [SerializeField] private UILabel newCooperation;

    /// <summary>
    /// Set by Open; OnClose dereferences it, so Open must run before the dialog can close.
    /// </summary>
    private CharacterGrowScene scene;

    private int oldLevel;
    private int oldHp;
    private int oldAttack;
    private int oldDefense;
    private int oldRecovery;
    private int oldCooperation;

    public void SetCurrent(int currentLevel, int currentHp, int currentAttack, int currentDefense, int currentRecovery, int currentCooperation)
    {
        oldLevel = currentLevel;
        oldHp = currentHp;
        oldAttack = currentAttack;
        oldDefense = currentDefense;
        oldRecovery = currentRecovery;
        oldCooperation = currentCooperation;

        this.currentLevel.text = string.Empty + currentLevel;
        this.currentHp.text = string.Empty + currentHp;
        this.currentAttack.text = string.Empty + currentAttack;
        this.currentDefense.text = string.Empty + currentDefense;
        this.currentRecovery.text = string.Empty + currentRecovery;
        this.currentCooperation.text = string.Empty + currentCooperation;
    }

    public void SetNew(int newLevel, int newHp, int newAttack, int newDefense, int newRecovery, int newCooperation)
    {
        this.newLevel.text = CharacterGrowLevelUpDialog.GetColorValue(newLevel, oldLevel);
        this.newHp.text = CharacterGrowLevelUpDialog.GetColorValue(newHp, oldHp);
        this.newAttack.text = CharacterGrowLevelUpDialog.GetColorValue(newAttack, oldAttack);
        this.newDefense.text = CharacterGrowLevelUpDialog.GetColorValue(newDefense, oldDefense);
        this.newRecovery.text = CharacterGrowLevelUpDialog.GetColorValue(newRecovery, oldRecovery);
        this.newCooperation.text = CharacterGrowLevelUpDialog.GetColorValue(newCooperation, oldCooperation);
    }

    public void Open(CharacterGrowScene scene)
    {
		SoundManager.Play (SoundID.SE_0004);

        this.scene = scene;
        // Also gives the scene to the CharacterGrowMaxLevelDialog component on the object that
        // CommonUI.OpenDialog returns, so that component holds it too.
        var dialog = CommonUI.OpenDialog(gameObject, OnClose).GetComponent<CharacterGrowMaxLevelDialog>();
        dialog.scene = scene;
    }

    /// <summary>
    /// Only plays a sound and hides the object; it does not call GoBack itself.
    /// </summary>
    public void OnYes()
    {
        Debug.Log("OnYes()");			
		SoundManager.Play (SoundID.SE_0002);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Callback handed to CommonUI.OpenDialog; it leaves the grow scene for the selection scene.
    /// </summary>
    public void OnClose()
    {
        scene.GoBack();
    }

}
