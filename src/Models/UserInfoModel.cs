namespace Tortabex.Models
{
    /// <summary>
    /// Raises change notification when the logged-in user is replaced.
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

    /// <summary>
    /// Image path and title for a popup entry.
    /// </summary>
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
    /// Its setters raise no change notification, so later edits do not reach bindings.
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
