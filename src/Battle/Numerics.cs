/*
 * Shows a number as a row of sprites, one per character, by naming each sprite Prefix + character
 * + Suffix. Setting Text removes periods, then walks Columns from index 0 upward while reading the
 * string from its last character. Columns[0] therefore holds the last digit. mColumnsLength is
 * only set at the end of Awake, so until then the Text setter loops zero times.
 */
namespace Battle
{
    using UnityEngine;

    public class Numerics : MonoBehaviour
    {
        //--------------------------------------
        // メンバ変数
        //--------------------------------------
        // 数字スプライトの配列（格納前提）
        [SerializeField] protected UISprite[] Columns = null;
        // 数値部分の文字列
        protected string mValue;
        // 数値部分の桁数
        protected int mLength;
        // 配列の要素数。
        protected int mColumnsLength;
        //--------------------------------------
        // プロパティ
        //--------------------------------------
        /// <summary>
        /// 数値を固定長にする。
        /// </summary>
        public bool IsZeroFix { get; set; }
        /// <summary>
        /// 数字の前に付加する文字列
        /// </summary>
        public string Prefix { get; set; }
        /// <summary>
        /// 数字の後に付加する文字列
        /// </summary>
        public string Suffix { get; set; }
        /// <summary>
        /// 数値
        /// 上書き代入時用の処理を記述している。
        /// </summary>
        public string Text
        {
            get { return this.mValue; }
            set
            {
                // The check compares against the stored value with periods already removed.
                // Assigning "1.5" twice therefore runs the loop both times, because "1.5" never
                // equals the stored "15". Assigning null throws at Replace unless null is already
                // held.
                if (value != this.mValue)
                {
                    // 保持用文字列に代入
                    this.mValue = value;
                    // ピリオドを取り除く
                    this.mValue = this.mValue.Replace(".", string.Empty);

                    // 文字列の桁数
                    int length = this.mLength = this.mValue.Length;

                    // フィールドに格納
                    var columns = this.Columns;
                    int columnsLength = this.mColumnsLength;
                    // Only mColumnsLength characters are drawn. For example, "12345" in three
                    // columns shows only "345", and the leading digits are dropped.
                    for (int i = 0; i < columnsLength; i++)
                    {
                        // 描画対象かどうか
                        // 描画対象の判定は、数値の桁数以内、
                        // もしくは、数値を固定長表示にする値
                        bool isRender = i < length || this.IsZeroFix;
                        // 所属オブジェクトの描画状態を変更
                        columns[i].gameObject.SetActive(isRender);
                        // 描画対象であれば、スプライト名の再設定
                        if(isRender)
                        {
                            string name;

                            // This branch is reached only when IsZeroFix is set. For example, "42"
                            // in four columns gives Columns[0] "2", Columns[1] "4", and Columns[2]
                            // and Columns[3] "0".
                            if(i >= length)
                            {// 桁数よりも大きい場合は無条件で0を表示
                                name = "0";
                            }
                            else
                            {
                                // 格納する桁を求める。
                                int charAt = length - 1 - i;
                                // スプライト名を求める。
                                name = this.mValue.Substring(charAt, 1);
                            }

                            // スプライト名を結合して画像名を多彩に
                            columns[i].spriteName = string.Format("{0}{1}{2}", this.Prefix, name, this.Suffix);
                        }
                    }
                }
            }
        }

        // 指定したカラーに変更する
        public void SetColor(Color color)
        {
            // This uses Columns.Length instead of mColumnsLength, so it reaches every sprite even
            // before Awake has run.
            for(int i = 0; i < Columns.Length; ++i)
            {
                Columns[i].color = color;
            }
        }

        //--------------------------------------
        // 処理
        //--------------------------------------
        public void Awake()
        {
            // 初期状態は空文字リテラル
            this.Prefix = string.Empty;
            this.Suffix = string.Empty;
            // At this point mColumnsLength is still 0, so this only sets the stored value to empty
            // and leaves every sprite as it was.
            this.Text = string.Empty;
            // 配列の要素数を記憶。
            this.mColumnsLength = this.Columns.Length;
        }

        // 表示を無効にする
        public void Disable()
        {
            // フィールドに格納
            var columns = this.Columns;
            int columnsLength = this.mColumnsLength;
            for (int i = 0; i < columnsLength; i++) 
            {
                // This turns off only the sprite components. The Text setter changes gameObject
                // activity and spriteName but never enabled, so sprites stay hidden after later
                // Text assignments.
                columns [i].enabled = false;
            }
        }
    }
}
