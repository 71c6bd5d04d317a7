/*
 * Holds merchant data read from the server and the user's most recent choices. MerchantResult
 * nests a SettingModel, whose options mostly arrive as lists of SettingItemModel entries (index,
 * name, selected flag), plus folder paths and push targets as SettingMerchantModel entries.
 * LastSettingModel keeps the item or index last picked for many of those lists, along with the
 * folders last used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Tortabex.Common;

namespace Tortabex.Models
{
    /// <summary>
    /// 获取商家信息
    /// </summary>
    public class MerchantResult
    {
        /// <summary>
        /// 1:显示商户名、2:显示药剤师名（setting.type=1时）
        /// </summary>
        public string display_name { get; set; }

        /// <summary>
        /// JAHIS功能关闭(0)、開启(1)
        /// </summary>
        public int jahis_setting { get; set; }

        /// <summary>
        /// 商家账号(6位随机数)
        /// </summary>
        public string pharmacy_id { get; set; }

        /// <summary>
        /// 0为商户,1为薬剤师
        /// </summary>
        public int type { get; set; }

        public SettingModel setting { get; set; }     //服务器返回的设置信息

        public PrescriptionNumModel prescriptionNum { get; set; }        //处方剩余枚数和过期时间
    }


    /// <summary>
    /// 服务器返回的设置信息
    /// </summary>
    public class SettingModel
    {
        /// <summary>
        /// 1不核查到期日8核查到期日
        /// </summary>
        public List<SettingItemModel> switch_space { get; set; }

        /// <summary>
        /// 不连携：jahis0数据、jahis1制度PLS、jahis2全PLS
        /// </summary>
        public List<SettingItemModel> jahis_setting { get; set; }

        /// <summary>
        /// Each entry in this and the following switch_ lists is one choice with its own index,
        /// name and selected flag; nothing here checks that exactly one entry is selected.
        /// </summary>
        public List<SettingItemModel> prod_code_type { get; set; }

        public List<SettingItemModel> switch_insurance_symbol { get; set; }

        public List<SettingItemModel> switch_insurance_number { get; set; }

        public List<SettingItemModel> switch_pe_bearer_no { get; set; }

        public List<SettingItemModel> switch_pe_beneficiary_no { get; set; }

        public List<SettingItemModel> switch_save_extension { get; set; }

        /// <summary>
        /// "pdf_selection_mode": [
        ///      {"index": 0,"name": "PDF全体"},
        //       {"index": 1,"name": "PDF一部分"},
        //       {"index": 2,"name": "写真"}
        //   ]
        /// </summary>
        public List<SettingItemModel> pdf_selection_mode { get; set; }

        public List<SettingItemModel> switch_pdf_delete { get; set; }
        public List<SettingItemModel> switch_pdf_delay_delete { get; set; }
        public List<SettingItemModel> switch_qr_recognition { get; set; }
        public List<SettingItemModel> switch_show_qr_mode { get; set; }
        public List<SettingItemModel> switch_ai_correction { get; set; }

        /// <summary>
        /// Option lists for hospital, patient and medicine list in the FeedbackJahisTypeModel
        /// shape.
        /// </summary>
        public FeedbackJahisTypeModel jahis_fields { get; set; }

        /// <summary>
        /// 読込フォルダ
        /// </summary>
        public string path_source { get; set; }

        /// <summary>
        /// 回復フォルダ（平文保存）
        /// </summary>
        public string path_destination { get; set; }

        /// <summary>
        /// 回復フォルダ（暗号化保存）
        /// </summary>
        public string path_image_encrypted { get; set; }

        /// <summary>
        /// NSIPS送信フォルダ
        /// </summary>
        public string nsips_folder { get; set; }

        /// <summary>
        /// Merchants that can be chosen as a push target; LastSettingModel holds one of the same
        /// type in LastSelectedPushMerchant.
        /// </summary>
        public List<SettingMerchantModel> jahis_push_list { get; set; }

        /// <summary>
        /// When a JSON deserializer that constructs the object first, such as Newtonsoft.Json
        /// imported here, fills this class, a missing jahis_output keeps -1 and missing jahis_data
        /// or jahis_index keep 1.
        /// </summary>
        public int jahis_output { get; set; } = -1;
        public int jahis_data { get; set; } = 1;
        public int jahis_index { get; set; } = 1;
        public List<SettingItemModel> jahis_receive_self { get; set; }
    }

    /// <summary>
    /// A selectable merchant, identified by a string id rather than an integer index as in
    /// SettingItemModel.
    /// </summary>
    public class SettingMerchantModel
    {
        public string id { get; set; }

        public string name { get; set; }

        public bool selected { get; set; }
    }

    /// <summary>
    /// One entry of a server option list: index is the numeric choice, name its label, selected
    /// whether it is the chosen entry.
    /// </summary>
    public class SettingItemModel
    {
        public int index { get; set; }

        public string name { get; set; }

        public bool selected { get; set; }
    }


    /// <summary>
    /// 保存最近的设置
    /// </summary>
    public class LastSettingModel
    {
        /// <summary>
        /// index为0表示不连携,为1表示是連携
        /// </summary>
        public SettingItemModel LastSelectedJahis;

        /// <summary>
        /// These and the other LastSelected SettingItemModel members are plain public fields, not
        /// properties, so anything that inspects only properties skips them; they start null.
        /// </summary>
        public SettingItemModel LastSelectedProd;
        public SettingItemModel LastSelectedInsuranceSymbol;
        public SettingItemModel LastSelectedInsuranceNumber;

        public SettingItemModel LastSelectedPeBearerNo;

        public SettingItemModel LastSelectedPeBeneficiaryNo;

        /// <summary>
        /// The int LastSelect members hold a chosen index instead of a whole item and start at 0,
        /// except LastSelectedReceiveSelf, which starts at 1.
        /// </summary>
        public int LastSelectSaveExt { get; set; }

        public int LastSelectPdfMode { get; set; }

        public int LastSelectPdfDelete { get; set; }
        public int LastSelectDelayDelete { get; set; }

        public int LastSelectQRReg { get; set; }

        public int LastSelectedReceiveSelf { get; set; } = 1;

        public int LastSelectQRIndex { get; set; }

        /// <summary>
        /// Folder paths start as empty strings, so reading them before any assignment yields ""
        /// rather than null.
        /// </summary>
        public string LastInputDirPath = "";

        public string LastOutputDirPath = "";
        /// <summary>
        /// 関数の読み込み内容を保存する
        /// </summary>
        public List<string> LastNoSelectList { get; set; } = new List<string>();
        public SettingItemModel LastSelectedSpace;
        public SettingMerchantModel LastSelectedPushMerchant;
        /// <summary>
        /// NSIPSフォルダを記録する
        /// </summary>
        public string LastNsDirPath = "";

        public string LastPreZipDirPath = "";
    }


    /// <summary>
    /// 商家数据结果
    /// </summary>
    public class MerchantListResult
    {
        /// <summary>
        /// Bare list of merchants; it stays null when the source omits it, since it has no
        /// initializer.
        /// </summary>
        public List<SettingMerchantModel> merchantList { get; set; }
    }

}
