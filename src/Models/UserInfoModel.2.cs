using System;

namespace Tortabex.Models
{
    /// <summary>
    /// 用户信息模型
    /// </summary>
    [Serializable]
    public class UserInfoModel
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
        /// 0为商户
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// token
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// 默认值 Bearer
        /// </summary>
        public string token_type { get; set; }
    }
}
