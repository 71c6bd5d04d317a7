using System.Collections.Generic;

namespace Tortabex.Common
{
    /// <summary>
    /// A prescription whose pages all arrived: its page images are zipped together.
    /// </summary>
    public class MergeModel
    {
        public string prescriptionId { get; set; }

        /// <summary>
        /// 13-digit ms timestamp.
        /// </summary>
        public string prescriptionCreatedAt { get; set; }

        public List<string> taskIds { get; set; }
    }
}
