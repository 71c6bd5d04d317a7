// Stand-in for the Tortabex server: the account and the records it keeps in memory.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TortabexServer
{
    /// <summary>
    /// One pharmacy account, read from accounts.json. Settings holds what the client saved
    /// through the update-merchant call, keyed by the names the client sends.
    /// </summary>
    public class Account
    {
        public string pharmacyId { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        public string displayName { get; set; }

        /// <summary>
        /// 0 = merchant, 1 = pharmacist.
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// Sheets allowed; 0 means no limit.
        /// </summary>
        public int quota { get; set; }

        public bool trial { get; set; }

        public int trialDays { get; set; } = 30;

        [JsonIgnore]
        public Dictionary<string, JToken> Settings = new Dictionary<string, JToken>();
    }

    /// <summary>
    /// One applied scan file with its pages in page order. A one-page file uses its fileId as the
    /// task id of its page, as the client expects.
    /// </summary>
    public class StoredFile
    {
        public string FileId { get; set; }

        public string PharmacyId { get; set; }

        public string OriginFileName { get; set; }

        public int PageCount { get; set; }

        public int QrIndexMode { get; set; }

        public long Timestamp { get; set; }

        public DateTime AppliedAt { get; set; }

        public List<string> TaskIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// One page (task). Uploaded is set by the upload call, also for pages sent without an image
    /// (fileStatus other than 1).
    /// </summary>
    public class StoredPage
    {
        public string TaskId { get; set; }

        public string FileId { get; set; }

        public string PharmacyId { get; set; }

        /// <summary>
        /// 1-based position in the file.
        /// </summary>
        public int Index { get; set; }

        public string Name { get; set; }

        public int FileStatus { get; set; }

        public byte[] Image { get; set; }

        public bool Uploaded { get; set; }

        public DateTime UploadedAt { get; set; }

        /// <summary>
        /// Id of the prescription the page belongs to, or null.
        /// </summary>
        public string PrescriptionId { get; set; }

        public bool Delivered { get; set; }
    }

    /// <summary>
    /// A QR result: the JAHIS text of one prescription and the pages it was read from. Its id is
    /// the task id of its first page.
    /// </summary>
    public class StoredPrescription
    {
        public string Id { get; set; }

        public string PharmacyId { get; set; }

        public string QrContent { get; set; }

        public string TxtName { get; set; }

        public string PatientName { get; set; }

        public string HospitalName { get; set; }

        public string OriginFileName { get; set; }

        public List<string> TaskIds { get; set; } = new List<string>();

        /// <summary>
        /// Creation time in Unix ms; sent as prescriptionCreatedAt and used by the detail page.
        /// </summary>
        public long CreatedAtMs { get; set; }

        public bool Delivered { get; set; }

        public bool Read { get; set; }
    }

    /// <summary>
    /// One NSIPS text sent by the client.
    /// </summary>
    public class StoredNsips
    {
        public string Id { get; set; }

        public string PharmacyId { get; set; }

        public string Content { get; set; }

        public string PatientId { get; set; }

        public string PatientName { get; set; }

        public bool HasError { get; set; }

        public DateTime ReceivedAt { get; set; }
    }

    /// <summary>
    /// One log upload: the file part and the text fields sent with it.
    /// </summary>
    public class StoredLog
    {
        public string PharmacyId { get; set; }

        public string PartName { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();

        public DateTime ReceivedAt { get; set; }
    }

    internal class Session
    {
        public string Token;

        public Account Account;

        public DateTime IssuedAt;

        public bool Refreshed;
    }

    /// <summary>
    /// Reads the names shown for a prescription from its JAHIS text. The text is CSV, one record a
    /// line, the first field being the record number (fields counted from 0):
    ///   record 1  (医療機関) "1,&lt;code kind&gt;,&lt;institution code&gt;,&lt;prefecture&gt;,&lt;name&gt;" → hospital = field 4;
    ///   record 11 (患者氏名) "11,&lt;patient code&gt;,&lt;kanji name&gt;,&lt;kana name&gt;"  → patient = field 2.
    /// A missing record or field gives "".
    /// </summary>
    public static class Jahis
    {
        public static string[] ParseHospitalPatient(string text)
        {
            string hospital = "";
            string patient = "";
            foreach (string line in (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(',');
                if (fields[0].Trim() == "1" && hospital == "" && fields.Length > 4)
                {
                    hospital = fields[4].Trim();
                }
                else if (fields[0].Trim() == "11" && patient == "" && fields.Length > 2)
                {
                    patient = fields[2].Trim();
                }
            }
            return new[] { hospital, patient };
        }
    }
}
