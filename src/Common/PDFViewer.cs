using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tortabex.Common
{
    /// <summary>
    /// WinForms viewer of the bundled manual, hosted by UsageWindow: a zoom toolbar above a
    /// scrolling column with one PictureBox per page. Uses no WPF type.
    /// </summary>
    public class PDFViewer
    {
        // Pages are rendered at 144 dpi and shown at 96 dpi at zoom 1, so zooming in stays sharp.
        private const int kDpi = 144;
        private const float kZoomStep = 1.25f;
        private const float kMinZoom = 0.5f;
        private const float kMaxZoom = 3f;

        private readonly Panel mPanel = new Panel { Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel mPages = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            BackColor = Color.Gray,
        };
        private Spire.Pdf.PdfDocument mDoc;
        private float mZoom = 1f;

        public PDFViewer()
        {
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.Add(NewZoomButton("拡大", () => Properties.Resources.img_zIn, kZoomStep));
            bar.Controls.Add(NewZoomButton("縮小", () => Properties.Resources.img_zOut, 1 / kZoomStep));
            // The fill area is added first so the toolbar docks at the top before it.
            mPanel.Controls.Add(mPages);
            mPanel.Controls.Add(bar);
        }

        /// <summary>
        /// Number of pages shown (one PictureBox each in the scrolling column); 0 when none is loaded.
        /// </summary>
        public int PageCount
        {
            get { return mPages.Controls.Count; }
        }

        public object GetPanel()
        {
            return mPanel;
        }

        /// <summary>
        /// Renders every page of the file; throws if it cannot be opened (the caller reports it).
        /// </summary>
        public void LoadPdfWithPath(string path)
        {
            ReleaseLoadedDoc();
            mDoc = new Spire.Pdf.PdfDocument(path);
            for (int i = 0; i < mDoc.Pages.Count; i++)
            {
                mPages.Controls.Add(new PictureBox
                {
                    Image = mDoc.SaveAsImage(i, kDpi, kDpi),
                    SizeMode = PictureBoxSizeMode.StretchImage,
                    Margin = new Padding(10),
                });
            }
            ApplyZoom();
        }

        public void ReleaseLoadedDoc()
        {
            foreach (PictureBox page in mPages.Controls)
            {
                page.Image?.Dispose();
            }
            mPages.Controls.Clear();
            if (mDoc != null)
            {
                mDoc.Close();
                mDoc.Dispose();
                mDoc = null;
            }
        }

        private Button NewZoomButton(string text, Func<Image> image, float factor)
        {
            Button button = new Button { Text = text, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
            try
            {
                button.Image = image();
            }
            catch (System.IO.FileNotFoundException)
            {
                // Under Mono the resource lookup reads every assembly attribute and fails
                // on the PresentationCore one the WPF build adds; the button keeps its text.
            }
            button.Click += (s, e) =>
            {
                mZoom = Math.Max(kMinZoom, Math.Min(kMaxZoom, mZoom * factor));
                ApplyZoom();
            };
            return button;
        }

        private void ApplyZoom()
        {
            float scale = mZoom * 96 / kDpi;
            foreach (PictureBox page in mPages.Controls)
            {
                page.Size = new Size((int)(page.Image.Width * scale), (int)(page.Image.Height * scale));
            }
        }
    }
}
