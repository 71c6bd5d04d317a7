// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), written for Tortabex from
// its callers (Service/AutoRun.cs). It has only the members this program calls: new WshShell(),
// WshShell.CreateShortcut(path) and IWshShortcut's TargetPath, WorkingDirectory, WindowStyle,
// Description, IconLocation and Save().
// Save() writes a plain-text shortcut file of this stand-in's own making (UTF-8 "key=value" lines
// under a header line). It is NOT the binary Windows .lnk format: Windows will not run it, and a
// real .lnk file reads back with an empty TargetPath.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string WorkingDirectory { get; set; }

        /// <summary>1 normal, 3 maximized, 7 minimized.</summary>
        int WindowStyle { get; set; }

        string Description { get; set; }

        string IconLocation { get; set; }

        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Returns an IWshShortcut for the path (typed object, as the COM method is). When the file
        /// exists and is in this stand-in's format, its values are loaded; nothing is written until Save.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            if (string.IsNullOrEmpty(pathLink))
            {
                throw new ArgumentNullException("pathLink");
            }
            var shortcut = new TextShortcut(Path.GetFullPath(pathLink));
            shortcut.Load();
            return shortcut;
        }
    }

    internal sealed class TextShortcut : IWshShortcut
    {
        internal const string Header = "; Tortabex shortcut stand-in: key=value text, not the binary Windows .lnk format";

        private readonly string path;

        internal TextShortcut(string path)
        {
            this.path = path;
            TargetPath = string.Empty;
            WorkingDirectory = string.Empty;
            Description = string.Empty;
            IconLocation = string.Empty;
            WindowStyle = 1;
        }

        public string TargetPath { get; set; }

        public string WorkingDirectory { get; set; }

        public int WindowStyle { get; set; }

        public string Description { get; set; }

        public string IconLocation { get; set; }

        internal void Load()
        {
            if (!File.Exists(path))
            {
                return;
            }
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0 || lines[0] != Header)
            {
                return; // not written by this stand-in (for example a real .lnk)
            }
            var values = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith(";", StringComparison.Ordinal) || eq <= 0)
                {
                    continue;
                }
                values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            TargetPath = Get(values, "TargetPath");
            WorkingDirectory = Get(values, "WorkingDirectory");
            Description = Get(values, "Description");
            IconLocation = Get(values, "IconLocation");
            int style;
            if (int.TryParse(Get(values, "WindowStyle"), NumberStyles.Integer, CultureInfo.InvariantCulture, out style))
            {
                WindowStyle = style;
            }
        }

        public void Save()
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var sb = new StringBuilder();
            sb.Append(Header).Append('\n');
            Line(sb, "TargetPath", TargetPath);
            Line(sb, "WorkingDirectory", WorkingDirectory);
            Line(sb, "WindowStyle", WindowStyle.ToString(CultureInfo.InvariantCulture));
            Line(sb, "Description", Description);
            Line(sb, "IconLocation", IconLocation);
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        private static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        // Values are kept on one line: line breaks become spaces.
        private static void Line(StringBuilder sb, string key, string value)
        {
            string flat = (value ?? string.Empty).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            sb.Append(key).Append('=').Append(flat).Append('\n');
        }
    }
}
