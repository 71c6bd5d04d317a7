/*
 * Describes one QR image in a batch: its bytes, decoded text, position, related indexes, task ids
 * and upload state. The constructor sets name, bytes, decoded value and index; every other member
 * keeps its initializer until assigned.
 */
using System.Collections.Generic;

namespace Tortabex.Models
{
    public class QRInfoModel
    {
        public string imgName { get; set; } = "";
        /// <summary>
        /// QR的二进制
        /// </summary>
        public byte[] imgData;

        public string jahisValue { get; set; } = "";

        public string patientName { get; set; } = "";
        public string hospitaltName { get; set; } = "";

        /// <summary>
        /// qr在批里面的索引，从1开始
        /// </summary>
        public int index { get; set; } = 1;

        /// <summary>
        /// 解析出来的txt的名字，会进行重新生成
        /// </summary>
        public string txtName { get; set; } = "";

        public string id { get; set; } = "";

        /// <summary>
        /// 包含了他的qr的index
        /// </summary>
        public List<int> includeIndexs { get; set; } = new List<int>();

        /// <summary>
        /// Values are typed as object, so readers must cast each task id back to the type that was
        /// stored.
        /// </summary>
        public Dictionary<string, object> qrTaskIds { get; set; } = new Dictionary<string, object>();

        public UploladFileStatus fileStatus = UploladFileStatus.OKImg;

        public int retryTime = 0;

        public List<string> include { get; set; } = new List<string>();

        /// <summary>
        /// imgBytes is stored as the same array reference, not copied, so later changes to the
        /// caller's array show here.
        /// </summary>
        public QRInfoModel(string imgName, byte[] imgBytes, string jahisValue, int index)
        {
            this.imgName = imgName;
            this.imgData = imgBytes;
            this.jahisValue = jahisValue;
            this.index = index;
        }
    }
}
