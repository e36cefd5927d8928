/*
 * Draws one slot of the party selector. Init either fills cost and stat labels from the card or,
 * for an empty slot, hides them and shows a "button_set" overlay. It then routes the icon's tap
 * and long press back to the owning PartyEditScene. A tap opens member selection for this slot's
 * index. A long press asks the scene to open the stored card's detail, which the scene ignores for
 * an empty slot.
 */
using Data.Player;
using UnityEngine;

public class PartyEditSceneSelectorColumn : MonoBehaviour
{
    public GameObject LeaderMark;
    public PlayerCardIcon Icon;

    public UILabel CostLabel;
    public UILabel HPLabel;
    public UILabel AttackLabel;
    public UILabel DefenseLabel;
    public UILabel RecoverLabel;
    public UILabel UnisonLabel;
    public UILabel SpeedLabel;

    private PartyEditScene mScene;
    private Card mCard;
    private int mIndex;

    public void Init(PartyEditScene scene, Party party, Card card, int index)
    {
        mScene = scene;
        mCard = card;
        mIndex = index;

        if (mCard == null)
        {
            LeaderMark.SetActive(false);
            CostLabel.gameObject.SetActive(false);
            HPLabel.gameObject.SetActive(false);
            AttackLabel.gameObject.SetActive(false);
            DefenseLabel.gameObject.SetActive(false);
            RecoverLabel.gameObject.SetActive(false);
            UnisonLabel.gameObject.SetActive(false);
            SpeedLabel.gameObject.SetActive(false);
            Icon.Init(null, null, null);
            Icon.SetOverlay("button_set");
        }
        else
        {
            // The leader mark is shown only when this card's id equals the party's Leader.
            LeaderMark.SetActive(party.Leader == mCard.Id);
            CostLabel.gameObject.SetActive(true);
            HPLabel.gameObject.SetActive(true);
            AttackLabel.gameObject.SetActive(true);
            DefenseLabel.gameObject.SetActive(true);
            RecoverLabel.gameObject.SetActive(true);
            UnisonLabel.gameObject.SetActive(true);
            SpeedLabel.gameObject.SetActive(true);

            var info = mCard.GetInfo();
            CostLabel.text = info.mci_teamcost.ToString();
            HPLabel.text = mCard.GetHitpoint().ToString();
            AttackLabel.text = mCard.GetAttack().ToString();
            DefenseLabel.text = mCard.GetDefense().ToString();
            RecoverLabel.text = mCard.GetRecover().ToString();
            UnisonLabel.text = mCard.GetUnison().ToString();
            SpeedLabel.text = mCard.GetSpeed().ToString();
            // The icon texture is read from the scene context by the card's icon path. The "as"
            // cast gives null if that entry is not a Texture.
            Icon.Init(mCard, mScene.Context.Get(info.GetIconPath()) as Texture, null);
        }

        // Wired in both branches, so tapping an empty slot still opens member selection.
        Icon.SetEvents(OnTap, OnLongPress);
    }

    public void OnTap(Card card)
    {
        mScene.OnTapMember(mIndex);
    }

    public void OnLongPress(Card card)
    {
        // Uses the card stored by Init rather than the callback argument.
        mScene.OpenDetail(mCard);
    }
}
