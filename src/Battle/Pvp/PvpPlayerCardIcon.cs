/*
 * Configures the card icon for one PVP party member. SetCard looks up the card's master data,
 * activates the icon, assigns fixed draw depths and fills in the art, then writes a level label
 * colored by how far the card has grown.
 */
using UnityEngine;

namespace Battle.Pvp
{
    public class PvpPlayerCardIcon : MonoBehaviour
    {
        public CharacterCardIcon CardIconPrefab;

        public UILabel Level;

        protected void Awake()
        {
            Level.text = string.Empty;
        }

        /// <summary>
        /// カード情報から表示を設定する.
        /// </summary>
        /// <param name="character"></param>
        public void SetCard(CharacterAbstract character)
        {
            var cardData = MasterData.Get<Data.Gen.MstCardInfo>(character.CardId);
            var card = character.Card;
            var icon = CardIconPrefab;
            icon.gameObject.SetActive(true);
            // The fixed depths stack background, face art, frame, type mark and rarity in that
            // order, with the six directional type sprites sharing 212.
            icon.Background.depth = 207;
            icon.Icon.depth = 208;
            icon.Frame.depth = 210;
            icon.Type.depth = 211;
            icon.TypeFront1.depth = 212;
            icon.TypeFront2.depth = 212;
            icon.TypeSide1.depth = 212;
            icon.TypeSide2.depth = 212;
            icon.TypeBehind1.depth = 212;
            icon.TypeBehind2.depth = 212;
            icon.Rarity.depth = 213;
            icon.SetCard(cardData, character.FaceIconTexture);

            // 育成レベルの設定
            if (card.Level < card.MaxLevel)
            {
                // Below MaxLevel the label is plain text. At MaxLevel but under the master limit
                // level, NGUI color tags make it yellow, and at the limit it reads a red "Lv.MAX".
                // The number shown comes from character.Level, while the checks use card.Level.
                Level.text = string.Format("Lv.{0}", character.Level);
            }
            else if (card.Level < card.GetMaster().mcs_limitlevel)
            {
                Level.text = string.Format("[ffff00]Lv.{0}[-]", character.Level);
            }
            else
            {
                Level.text = "[ff0000]Lv.MAX[-]";
            }
        }
    }
}
