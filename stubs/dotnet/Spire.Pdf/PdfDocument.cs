// Stand-in for the Spire.PDF library (namespace Spire.Pdf), written for Tortabex from its callers.
// It has only the members this program calls: new PdfDocument(path), Pages.Count,
// SaveAsImage(pageIndex, dpiX, dpiY), Close() and Dispose().
// The work is handed on to poppler-utils: "pdfinfo" reads the page count and "pdftoppm" renders
// one page to PNG, which is loaded as a Bitmap. Both tools must be on the PATH.
// No type here may share a name with a PdfSharp.Pdf type (PdfPage, PdfPages, ...), because
// OCRRegService imports both namespaces.

using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Spire.Pdf
{
    /// <summary>A PDF file opened for rendering. The constructor throws if poppler cannot open it.</summary>
    public class PdfDocument : IDisposable
    {
        private readonly string filePath;
        private bool closed;

        public PdfDocument(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            this.filePath = Path.GetFullPath(filePath);
            if (!File.Exists(this.filePath))
            {
                throw new FileNotFoundException("PDF file not found.", this.filePath);
            }

            string output = PopplerTool.Run("pdfinfo", new[] { this.filePath });
            int count = -1;
            foreach (string line in output.Split('\n'))
            {
                if (line.StartsWith("Pages:", StringComparison.Ordinal))
                {
                    int.TryParse(line.Substring("Pages:".Length).Trim(), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out count);
                    break;
                }
            }
            if (count < 0)
            {
                throw new InvalidDataException("pdfinfo reported no page count for " + this.filePath);
            }
            Pages = new PdfPageCollection(count);
        }

        public PdfPageCollection Pages { get; private set; }

        /// <summary>Renders one page (0-based) at the given resolution.</summary>
        public Image SaveAsImage(int pageIndex, int dpiX, int dpiY)
        {
            if (closed)
            {
                throw new ObjectDisposedException("PdfDocument");
            }
            if (pageIndex < 0 || pageIndex >= Pages.Count)
            {
                throw new ArgumentOutOfRangeException("pageIndex");
            }
            if (dpiX <= 0 || dpiY <= 0)
            {
                throw new ArgumentOutOfRangeException(dpiX <= 0 ? "dpiX" : "dpiY");
            }

            string tempDir = Path.Combine(Path.GetTempPath(), "spire-stand-in-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            try
            {
                string page = (pageIndex + 1).ToString(CultureInfo.InvariantCulture);
                PopplerTool.Run("pdftoppm", new[]
                {
                    "-rx", dpiX.ToString(CultureInfo.InvariantCulture),
                    "-ry", dpiY.ToString(CultureInfo.InvariantCulture),
                    "-f", page, "-l", page, "-png",
                    filePath, Path.Combine(tempDir, "page")
                });

                // pdftoppm names the file page-N.png, zero-padded to the width of the page count.
                string[] pngs = Directory.GetFiles(tempDir, "*.png");
                if (pngs.Length != 1)
                {
                    throw new InvalidDataException("pdftoppm produced no image for page " + page + " of " + filePath);
                }

                // Copy into a new Bitmap so the PNG file is no longer held and can be deleted.
                Bitmap copy;
                using (var stream = new FileStream(pngs[0], FileMode.Open, FileAccess.Read))
                using (var loaded = Image.FromStream(stream))
                {
                    copy = new Bitmap(loaded);
                }
                copy.SetResolution(dpiX, dpiY);
                return copy;
            }
            finally
            {
                try
                {
                    Directory.Delete(tempDir, true);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public void Close()
        {
            closed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>The document's pages; only the count is needed.</summary>
    public class PdfPageCollection
    {
        internal PdfPageCollection(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }

    /// <summary>Runs a poppler-utils command and returns its standard output.</summary>
    internal static class PopplerTool
    {
        private const int ToolTimeoutMs = 120000;

        internal static string Run(string tool, string[] args)
        {
            var sb = new StringBuilder();
            foreach (string a in args)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(Quote(a));
            }

            var info = new ProcessStartInfo(tool, sb.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            using (Process p = Process.Start(info))
            {
                var stderrTask = p.StandardError.ReadToEndAsync();
                string stdout = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(ToolTimeoutMs))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    throw new TimeoutException(tool + " did not finish in time.");
                }
                p.WaitForExit();
                string stderr = stderrTask.Result;
                if (p.ExitCode != 0)
                {
                    throw new InvalidDataException(tool + " failed (exit code " + p.ExitCode + "): " + stderr.Trim());
                }
                return stdout;
            }
        }

        // Quotes one argument by the Windows command-line rules, which Mono also follows.
        private static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '"' }) < 0)
            {
                return arg;
            }
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
