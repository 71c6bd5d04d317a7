using System.IO;
using System.Windows.Forms;
using Tortabex.Common;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// The usage window's WinForms viewer with the manual that ships with the program.
    /// </summary>
    public class ManualViewerTests
    {
        [Fact]
        public void ShippedManualIsRenderedPageByPage()
        {
            // The path is relative to the working directory, so the test output folder must hold
            // the shipped Resources folder.
            string manual = Path.Combine("Resources", "Pdf", "tortabex-manual.pdf");
            Assert.True(File.Exists(manual));
            PDFViewer viewer = new PDFViewer();
            Control panel = (Control)viewer.GetPanel();
            viewer.LoadPdfWithPath(manual);
            Assert.Equal(2, viewer.PageCount);
            // The panel's first child holds one PictureBox per page; index 0 is the first page.
            PictureBox page = (PictureBox)panel.Controls[0].Controls[0];
            Assert.True(page.Image.Width > 500);
            viewer.ReleaseLoadedDoc();
            Assert.Equal(0, viewer.PageCount);
        }
    }
}
