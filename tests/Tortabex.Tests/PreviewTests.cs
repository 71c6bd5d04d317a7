using System.Collections.Generic;
using Tortabex.Common;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// The settings page's JAHIS preview: unticked fields and the display switches.
    /// </summary>
    public class PreviewTests
    {
        private static Dictionary<string, string> Switches(string symbol, string number, string bearer, string beneficiary)
        {
            // Keys "11" to "14" are the four display switches, in the order of the parameters.
            return new Dictionary<string, string> { { "11", symbol }, { "12", number }, { "13", bearer }, { "14", beneficiary } };
        }

        [Fact]
        public void HiddenFieldsAndSwitchesLeaveThePreview()
        {
            // With nothing unticked and every switch "1", the preview is the template text
            // unchanged.
            Assert.Equal(ConstantText.PreViewStr, PreTextUtils.UpdateTextWithOptions(new List<string>(), Switches("1", "1", "1", "1")));

            string text = PreTextUtils.UpdateTextWithOptions(new List<string> { "11-3", "5" }, Switches("2", "1", "1", "2"));
            Assert.Contains("11,0001,,ミホン　タロウ\r\n", text);
            // Field "5" is unticked, so no line of record 5 is left.
            Assert.DoesNotContain("\r\n5,", text);
            Assert.Contains("\r\n23,,１２３,1,01\r\n", text);
            Assert.Contains("\r\n22,06123456\r\n", text);
            Assert.Contains("\r\n27,12345678,\r\n", text);
        }
    }
}
