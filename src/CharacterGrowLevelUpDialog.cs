/*
 * Shows a card's stats before and after a level-up and hides itself when dismissed. A caller first
 * passes the old values to SetCurrent, which fills the current-value labels and also remembers
 * those values. It then passes the results to SetNew, which colors each new label by comparing it
 * with the remembered value, so SetNew only colors correctly after SetCurrent. Open plays a sound
 * and shows the dialog through CommonUI, and OnFinish plays another sound and deactivates the
 * object.
 */
using UnityEngine;

public class CharacterGrowLevelUpDialog : MonoBehaviour {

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
    /// Baseline stored by SetCurrent so that SetNew can tell which stats rose and which fell.
    /// </summary>
    private int oldLevel;
    private int oldHp;
    private int oldAttack;
    private int oldDefense;
    private int oldRecovery;
    private int oldCooperation;

    // Use this for initialization
	void Start () {

    }

    // Update is called once per frame
    void Update () {

    }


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

    /// <summary>
    /// Call after SetCurrent; before the first SetCurrent every old value is 0, so any positive
    /// stat shows as risen.
    /// </summary>
    public void SetNew(int newLevel, int newHp, int newAttack, int newDefense, int newRecovery, int newCooperation)
    {
        this.newLevel.text = GetColorValue(newLevel, oldLevel);
        this.newHp.text = GetColorValue(newHp, oldHp);
        this.newAttack.text = GetColorValue(newAttack, oldAttack);
        this.newDefense.text = GetColorValue(newDefense, oldDefense);
        this.newRecovery.text = GetColorValue(newRecovery, oldRecovery);
        this.newCooperation.text = GetColorValue(newCooperation, oldCooperation);
    }

    public void Open()
    {
		SoundManager.Play (SoundID.SE_0004);

        CommonUI.OpenDialog(gameObject);
    }

    public void OnFinish()
    {
        Debug.Log("OnFinish()");
		SoundManager.Play (SoundID.SE_0002);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Wraps value in an NGUI color tag closed by [-], using one color when it exceeds oldValue and
    /// another when it is below. Equal values get no tag. For example, (12, 10) gives 12 in the
    /// rising color, while (10, 10) gives plain 10.
    /// </summary>
    public static string GetColorValue(int value, int oldValue)
    {
        if (value > oldValue)
        {
            return "[FFF000]" + value + "[-]";
        } else if (value < oldValue)
        {
            return "[FF0000]" + value + "[-]";
        }
        return string.Empty + value;
    }
}
