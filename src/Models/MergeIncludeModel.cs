/*
 * Pairs a merged string with the indexes it includes; the constructor replaces the initial empty
 * list with the given list reference, so passing null leaves it null.
 */
using System.Collections.Generic;

namespace Tortabex.Models
{
    public class MergeIncludeModel
    {
        public string MergeStr { get; set; }

        public List<int> IncludeIndexs { get; set; } = new List<int>();

        public MergeIncludeModel(string mergeStr, List<int> includeIndexs)
        {
            this.MergeStr = mergeStr;
            this.IncludeIndexs = includeIndexs;
        }
    }
}
