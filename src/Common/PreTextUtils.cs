using System.Collections.Generic;

namespace Tortabex.Common
{
    public static class ConstantText
    {
        public static string PreViewStr = "";
    }

    public static class PreTextUtils
    {
        public static string UpdateTextWithOptions(List<string> hiddenFieldValues, Dictionary<string, string> switches)
        {
            return ConstantText.PreViewStr;
        }
    }
}
