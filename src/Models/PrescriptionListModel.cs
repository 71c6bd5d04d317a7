/*
 * Holds one page of a prescription list: its rows plus pagination counts for total, current page
 * and last page. Each row is a ViewModelBase, so a bound view refreshes when Status or
 * IsItemSelected change.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Tortabex.Models
{
    public class PrescriptionListResult
    {
        public List<ListItemModel> list;

        public PageModel paginate;
    }

    public class PageModel
    {
        public int total;

        public int current_page;

        public int last_page;
    }

    /// <summary>
    /// Only Status and IsItemSelected raise PropertyChanged; the other members are plain fields or
    /// auto-properties, so changing them after binding does not refresh the view.
    /// </summary>
    public class ListItemModel : ViewModelBase
    {
        public string id;

        private int status;

        /// <summary>
        ///  0:待送信 1:送信中 2:送信失敗 3:送信済み
        /// </summary>
        public int Status
        {
            get => status;
            set
            {
                // Notification fires on every assignment, even when the value is unchanged.
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        public int endFlag { get; set; } = 1;

        public string timestampFormat { get; set; }

        public string patientNameKanji { get; set; }

        public string hospitalName { get; set; }

        public string doctorName { get; set; }

        public string detailsLink { get; set; } = "";

        /// <summary>
        /// 1: 同じ薬剤師でログインして点数確認　0: 異なる薬剤師でログイン
        /// </summary>
        public int clientType { get; set; }

        public bool IsShowSkeleton { get; set; }

        private bool isItemSelected = false;
        public bool IsItemSelected
        {
            get => isItemSelected;
            set
            {
                isItemSelected = value;
                RaisePropertyChanged("IsItemSelected");
            }
        }
    }
}
