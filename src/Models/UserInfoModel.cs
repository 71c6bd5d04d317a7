/*
 * Holds the signed-in user's display, type and token data, plus small view models: a tab model
 * that notifies when UserInfo is replaced, a popup image and title pair, and a menu entry.
 */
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

    /// <summary>
    /// Only replacing the whole UserInfo raises PropertyChanged; changing a field inside the
    /// current object does not.
    /// </summary>
    public class MainTabModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private UserInfoModel userinfo;

        public UserInfoModel UserInfo
        {
            get => userinfo;
            set
            {
                userinfo = value;
                RaisePropertyChanged("UserInfo");
            }
        }
    }

    public class PopModel
    {
        public string ImgSouce { get; set; }

        public string Title { get; set; }

        public PopModel(string source, string title)
        {
            this.ImgSouce = source;
            this.Title = title;
        }
    }

    /// <summary>
    /// Derives from ViewModelBase, but its properties are plain auto-properties, so setting Checked
    /// or the colors raises no change notification.
    /// </summary>
    public class MenuModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public string ImgSource { get; set; }

        public string Title { get; set; }

        public string TitleColor { get; set; }

        public string BackColor { get; set; }

        public bool Checked { get; set; }
    }
}
