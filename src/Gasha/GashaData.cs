/*
 * Turns one gasha entry from the GetGashaList web API response into view models. GashaData holds
 * the screen-level fields, and GashaButtonData holds one entry per exec button with a back
 * reference to its parent. GashaData.FromAPIResponse builds the parent first and then passes that
 * same instance to GashaButtonData.FromAPIResponse for every button. Image names become resource
 * paths under "Gasha/", and both models keep the raw API object in src. The button class also maps
 * its cost and gasha type enums to icon paths and display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gasha
{
    /// <summary>
    /// ガシャデータ
    /// </summary>
    public class GashaData
    {
        public string ScreenID;                              //ガシャ画面定義ID
        public DateTime OpenDate;                            //（ガシャの画面で表示する）掲載開始日時
        public DateTime CloseDate;                           //（ガシャの画面で表示する）掲載終了日時
        public string TitleImage;                            //タイトル画像
        public string BackgroundBaseImage;                   //背景ベース画像
        public List<string> BackgroundImages;                //背景色違い画像
        public int BoxCount;                                 //ボックスの残り
        public bool IsEnableBoxReset;                        //ボックスのリセット
        public int DisplayOrder;                             //表示順
        public List<GashaButtonData> Buttons;                //ガシャボタンの情報

        public WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList src;   //ソースデータ

                                                             //WebAPI の情報から構築する
        public static GashaData FromAPIResponse(string screenID, WebAPI.Gen.GetGashaList.GetGashaListResponse.GashaList data)
        {
            var model = new GashaData();
            model.ScreenID = screenID;
            model.OpenDate = data.view_open_date;
            model.CloseDate = data.view_close_date;
            model.TitleImage = string.Format("Gasha/{0}", data.title_img);
            model.BackgroundBaseImage = string.Format("Gasha/{0}", data.background_base_image);
            // Keys are parsed as integers before sorting so numeric order wins over string order,
            // e.g. keys "1", "10", "2" give images 1, 2, 10; a key that is not an integer makes
            // int.Parse throw.
            model.BackgroundImages = data.background_images.OrderBy(x => int.Parse(x.Key)).Select(x => string.Format("Gasha/{0}", x.Value)).ToList();
            model.BoxCount = data.box_rest_count;
            // Any non-zero flag value counts as reset enabled, not only 1.
            model.IsEnableBoxReset = data.box_reset_flg == 0 ? false : true;
            model.DisplayOrder = data.order;
            // Buttons use the same integer key ordering as the backgrounds, and each dictionary
            // key becomes that button's GashaID.
            model.Buttons = data.execButton.OrderBy(x => int.Parse(x.Key)).Select(x => GashaButtonData.FromAPIResponse(model, x.Key, x.Value)).ToList();

            model.src = data;

            return model;
        }

    }

    /// <summary>
    /// ガシャボタンデータ
    /// </summary>
    public class GashaButtonData
    {
        public GashaData Gasha;           //ガシャデータ
        public string GashaID;            //ガシャボタンID
        public GashaType GashaType;       //ガシャボタンタイプ
        public string Title;              //タイトル
        public string ButtonImage;        //ボタン画像
        public string ButtonOnImage;      //ボタン画像オン状態 _on
        public string CostName;           //消費物名
        public CostType CostType;         //消費物タイプ
        public int CostID;                //消費物ID
        public int CostValue;             //消費数
        public int CostCredit;            //所有数

        public WebAPI.Gen.GetGashaList.GetGashaListResponse.Execbutton src;   //ソースデータ

                                                                              //WebAPI の情報から構築する
        public static GashaButtonData FromAPIResponse(GashaData gasha, string key, WebAPI.Gen.GetGashaList.GetGashaListResponse.Execbutton data)
        {
            // The dictionary key is kept as GashaID, and the pressed-state path is the same name
            // with "_on" appended, e.g. button_img "btn01" gives "Gasha/btn01" and
            // "Gasha/btn01_on"; the integer type codes are cast straight to the enums without
            // range checks.
            return new GashaButtonData
            {
                Gasha = gasha,                                 //（引数からセットされる）
                GashaID = key,                                 //Dictのキーから取得
                GashaType = (GashaType)data.gasha_type,        //そのまま
                Title = data.title,                            //そのまま
                ButtonImage = string.Format("Gasha/{0}", data.button_img),      //Gashaフォルダ以下に配置
                ButtonOnImage = string.Format("Gasha/{0}_on", data.button_img), //Gashaフォルダ以下に配置
                CostType = (CostType)data.cost_type,           //そのまま
                CostName = data.cost_name,                     //そのまま
                CostID = data.pay_item_id,                     //そのまま
                CostValue = data.cost,                         //そのまま
                CostCredit = data.user_cost_num,               //そのまま

                src = data,                                    //ソースデータ
            };
        }

        //消費物アイコンパスを得る
        public string GetCostIcon()
        {
            // Stone and Medal icons come from thumbnail names in the settings master data,
            // prefixed with "Item/"; Item cost looks up the item master by CostID and uses that
            // item's icon path; any other cost type yields an empty string.
            switch (CostType)
            {
                case CostType.Stone: return "Item/" + MasterData.Get<Data.Gen.MstSettingParams>("THUMBNAIL_STONE").sp_value;
                case CostType.Medal: return "Item/" + MasterData.Get<Data.Gen.MstSettingParams>("THUMBNAIL_MEDAL").sp_value;
                case CostType.Item: return MstItemExtension.GetIconPath(MasterData.Get<Data.Gen.MstItem>(CostID.ToString()));
                default: return string.Empty;
            }
        }

        //ガシャタイプを文字列表現で
        public string GashaTypeText
        {
            get
            {
                // Normal and Box share the single-draw label and their 11 variants share the
                // 11-draw label; any other type gives an empty string, which leaves that slot
                // blank in the confirmation text.
                switch (GashaType)
                {
                    case GashaType.Normal:
                    case GashaType.Box:
                        return "シングル";

                    case GashaType.Normal11:
                    case GashaType.Box11:
                        return "11連続";

                    default:
                        return string.Empty;
                }
            }
        }

        //消費物タイプを文字列表現で
        public string CostUnitText
        {
            get
            {
                // Stones and items use one counter word and medals another; other cost types give
                // an empty unit.
                switch (CostType)
                {
                    case CostType.Stone:
                    case CostType.Item:
                        return "個";

                    case CostType.Medal:
                        return "枚";

                    default:
                        return string.Empty;
                }
            }
        }
    }
}
