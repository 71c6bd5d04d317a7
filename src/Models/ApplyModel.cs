using System.Collections.Generic;
using Tortabex.Common;
using Tortabex.ViewModels;

namespace Tortabex.Models
{
    /// <summary>
    /// Reply of kAsyncApplyURL: the remaining prescriptions and the ids for the file's pages.
    /// </summary>
    public class ApplyModel
    {
        public PrescriptionNumModel prescriptionNum { get; set; }

        public ApplyResultModel applyResult { get; set; }
    }

    public class ApplyResultModel
    {
        public string fileId { get; set; }

        public int qrIndexMode { get; set; }

        /// <summary>
        /// Set when the apply carried qrContent.
        /// </summary>
        public QRResultModel qrResult { get; set; }

        /// <summary>
        /// One task id per page, in page order.
        /// </summary>
        public List<TaskIdModel> taskIds { get; set; }
    }

    public class QRResultModel
    {
        public string id { get; set; }

        public string qrContent { get; set; }

        public string txtName { get; set; }
    }

    public class TaskIdModel
    {
        public string taskId { get; set; }
    }

    /// <summary>
    /// Reply of kUploadQRURL.
    /// </summary>
    public class UploadQRResult
    {
        public QRResultModel qrResult { get; set; }
    }

    /// <summary>
    /// Reply of kUploadFileURL.
    /// </summary>
    public class UploadFileModel
    {
        public string fileId { get; set; }
    }

    /// <summary>
    /// Reply of kUploadQueryURL: the pages of the file the server has no image of yet.
    /// </summary>
    public class UploadQueryModel
    {
        public bool needUpload { get; set; }

        public List<string> ids { get; set; }
    }

    /// <summary>
    /// Reply of kQrlistIdsURL; ids in finish are done without a QR result.
    /// </summary>
    public class QRListModel
    {
        public List<FloatQRViewModel> qrList { get; set; }

        public List<string> finish { get; set; }

        public List<MergeModel> merge { get; set; }
    }

    /// <summary>
    /// Sent as "fileStatus" with an upload; only OKImg carries image bytes.
    /// </summary>
    public enum UploladFileStatus
    {
        OKImg = 1,
        ConvertToImg = 2,
        EmptyImg = 3,
    }

    /// <summary>
    /// 处方剩余枚数: banner and dialog notices, used and quota counts.
    /// </summary>
    public class PrescriptionNumModel
    {
        public bool display { get; set; }

        public string dialogNotice { get; set; }

        public string bannerNotice { get; set; }

        public int used { get; set; }

        /// <summary>
        /// A quota of 0 hides the quota label.
        /// </summary>
        public int quota { get; set; }
    }
}
