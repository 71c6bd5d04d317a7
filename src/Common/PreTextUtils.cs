using System;
using System.Collections.Generic;

namespace Tortabex.Common
{
    public static class ConstantText
    {
        /// <summary>
        /// Sample JAHIS prescription shown as the settings preview: one CSV record per line
        /// (CRLF), the record number first.
        /// </summary>
        public static string PreViewStr =
            "JAHIS10\r\n" +
            "1,1,1234567,13,見本クリニック\r\n" +
            "2,100-0001,東京都千代田区見本町１－１\r\n" +
            "3,03-0000-0000,,\r\n" +
            "4,1,01,内科\r\n" +
            "5,,ミホン　イシ,見本　医師\r\n" +
            "11,0001,見本　太郎,ミホン　タロウ\r\n" +
            "12,1\r\n" +
            "13,19800101\r\n" +
            "21,1\r\n" +
            "22,06123456\r\n" +
            "23,見本,１２３,1,01\r\n" +
            "27,12345678,1234567\r\n" +
            "51,20240401\r\n" +
            "101,1,1,,7\r\n" +
            "111,1,1,,1日3回毎食後,3\r\n" +
            "201,1,1,1,2,620000001,見本錠５ｍｇ,3,1,錠";
    }

    public static class PreTextUtils
    {
        /// <summary>
        /// Field each display switch blanks when its index is "2" (非表示): "11" insurance symbol
        /// (record 23 field 2), "12" insurance number (record 22 field 2), "13" public-expense
        /// bearer number (record 27 field 2), "14" beneficiary number (record 27 field 3).
        /// </summary>
        private static readonly Dictionary<string, string> SwitchFields = new Dictionary<string, string>
        {
            { "11", "23-2" }, { "12", "22-2" }, { "13", "27-2" }, { "14", "27-3" },
        };

        /// <summary>
        /// Builds the preview from ConstantText.PreViewStr. A hidden value "N" drops every record
        /// whose record number is N; "N-M" empties field M of record N (field 1 is the record
        /// number, the commas stay). Other values change nothing. Nothing hidden and no switch at
        /// "2" gives PreViewStr unchanged.
        /// </summary>
        public static string UpdateTextWithOptions(List<string> hiddenFieldValues, Dictionary<string, string> switches)
        {
            HashSet<string> hidden = new HashSet<string>();
            foreach (string value in hiddenFieldValues ?? new List<string>())
            {
                if (value != null)
                {
                    hidden.Add(value.Trim());
                }
            }
            foreach (var pair in SwitchFields)
            {
                if (switches != null && switches.TryGetValue(pair.Key, out string index) && index == "2")
                {
                    hidden.Add(pair.Value);
                }
            }

            List<string> lines = new List<string>();
            foreach (string line in ConstantText.PreViewStr.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                string[] fields = line.Split(',');
                if (hidden.Contains(fields[0]))
                {
                    continue;
                }
                for (int i = 1; i < fields.Length; i++)
                {
                    if (hidden.Contains(fields[0] + "-" + (i + 1)))
                    {
                        fields[i] = "";
                    }
                }
                lines.Add(string.Join(",", fields));
            }
            return string.Join("\r\n", lines);
        }
    }
}
