namespace Tortabex.Common
{
    /// <summary>
    /// WinForms viewer of the bundled manual, hosted by UsageWindow.
    /// </summary>
    public class PDFViewer
    {
        public object GetPanel()
        {
            return null;
        }

        public void LoadPdfWithPath(string path)
        {
        }

        public void ReleaseLoadedDoc()
        {
        }
    }
}
