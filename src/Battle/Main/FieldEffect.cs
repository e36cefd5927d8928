/*
 * Builds a field effect from one battle-start response entry and turns its condition IDs into
 * display text. Attack and defence calculations read EffectID and EffectParam.
 */
namespace Battle.Main
{
	using System.Linq;

	[System.Serializable]
	public class FieldEffect
    {
		public string Text;
		/// <summary>
		/// Damage and unison calculations read 1/2 as attack up/down, 3/4 as defence up/down and
		/// 11/12 as unison up/down, each by EffectParam percent.
		/// </summary>
		public int EffectID;
		public int EffectParam;
		public int[] CondIDs;
		public int[] CondParams;

        public static FieldEffect MakeFrom(WebAPI.Gen.BeginBattle.BeginBattleResponse.EffectList data)
        {
            var e = new FieldEffect();
            e.Text = data.text;
            e.EffectID = data.effect;
            e.EffectParam = data.effect_param;
            // Condition 0 means an unused slot and is dropped. Each parameter is dropped with its
            // slot, so CondParams stays aligned with CondIDs.
            e.CondIDs = new int[] { data.cond1, data.cond2 }.Where(x => x != 0).ToArray();
            e.CondParams = new int[] { data.cond1_param, data.cond2_param }.Where((p, i) => (i == 0 ? data.cond1 : data.cond2) != 0).ToArray();
            return e;
        }


        /// <summary>
        /// Joins the labels with a full-width space; an unrecognised ID yields an empty string, so
        /// its separators remain in the text.
        /// </summary>
        public string Description
        {
            get
            {
                return string.Join("　", CondIDs.Select(cond =>
                {
                    switch (cond)
                    {
                        case 5:  return "全キャラクター";
                        case 6:  return "人間";
                        case 7:  return "吸血鬼";
                        // Attribute labels carry a bracketed colour code closed by [-], which the
                        // UI text renders as colour.
                        case 11: return "[fa2b30]火属性[-]";
                        case 12: return "[02afff]水属性[-]";
                        case 13: return "[14c83a]木属性[-]";
                        case 14: return "[f9f921]光属性[-]";
                        case 15: return "[c34ff9]闇属性[-]";
                        default: return string.Empty;
                    }
                }).ToArray());
            }
        }
    }
}
