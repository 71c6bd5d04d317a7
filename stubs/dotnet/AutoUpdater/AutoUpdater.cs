// Stand-in for the AutoUpdater.NET library (namespace AutoUpdaterDotNET), written for Tortabex from
// its callers. It has only the members this program calls: AutoUpdater.Start(appcastUrl),
// AutoUpdater.CheckForUpdateEvent, AutoUpdater.InstalledVersion,
// AutoUpdater.DownloadUpdate(args), and UpdateInfoEventArgs with Mandatory.Value.
// It shows no window of its own: the program's CheckForUpdateEvent handler decides what to show.
// The appcast is XML of the form
//   <item><version>1.2.0.0</version><url>...</url><changelog>...</changelog><mandatory>true</mandatory></item>
// (the <item> may also sit inside another root element).

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>Whether the update must be installed.</summary>
    public class Mandatory
    {
        public bool Value { get; set; }
    }

    /// <summary>The result of one update check.</summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        public UpdateInfoEventArgs()
        {
            Mandatory = new Mandatory();
        }

        /// <summary>True when the appcast version is newer than InstalledVersion.</summary>
        public bool IsUpdateAvailable { get; set; }

        /// <summary>Where the installer is downloaded from (appcast &lt;url&gt;).</summary>
        public string DownloadURL { get; set; }

        /// <summary>The newest version, as written in the appcast &lt;version&gt;.</summary>
        public string CurrentVersion { get; set; }

        public Version InstalledVersion { get; set; }

        /// <summary>Appcast &lt;changelog&gt;, as written (UpdateWindow shows it as text).</summary>
        public string ChangelogURL { get; set; }

        public Mandatory Mandatory { get; set; }

        /// <summary>Set when the check failed (download, XML or version error); the other fields may then be empty.</summary>
        public Exception Error { get; set; }
    }

    public static class AutoUpdater
    {
        private static Version installedVersion;

        /// <summary>
        /// Raised once per Start with the result. It is posted to the SynchronizationContext of the
        /// thread that called Start (the UI thread when Start is called from WPF); when that thread
        /// has none, it is raised on the background thread.
        /// </summary>
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>The version compared against; defaults to the entry assembly's version.</summary>
        public static Version InstalledVersion
        {
            get
            {
                if (installedVersion != null)
                {
                    return installedVersion;
                }
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Version : new Version(0, 0, 0, 0);
            }
            set
            {
                installedVersion = value;
            }
        }

        /// <summary>Reads the appcast at the given URL on a background thread, then raises CheckForUpdateEvent.</summary>
        public static void Start(string appCast)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Version installed = InstalledVersion;

            var worker = new Thread(() =>
            {
                UpdateInfoEventArgs args = Check(appCast, installed);
                CheckForUpdateEventHandler handler = CheckForUpdateEvent;
                if (handler == null)
                {
                    return;
                }
                if (context != null)
                {
                    context.Post(_ => handler(args), null);
                }
                else
                {
                    handler(args);
                }
            });
            worker.IsBackground = true;
            worker.Name = "AutoUpdater check";
            worker.Start();
        }

        /// <summary>
        /// Downloads args.DownloadURL into a new folder under the temp folder and starts it.
        /// Returns true once the download has been started, false when the download or the start
        /// failed (the reason goes to Trace, and the temp folder is removed). Blocks while downloading.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            string dir = null;
            try
            {
                if (args == null || string.IsNullOrEmpty(args.DownloadURL))
                {
                    throw new ArgumentException("No download URL.");
                }
                var uri = new Uri(args.DownloadURL);
                string name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
                if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    name = "update.exe";
                }
                dir = Path.Combine(Path.GetTempPath(), "AutoUpdater-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, name);

                using (var client = new WebClient())
                {
                    client.DownloadFile(uri, file);
                }

                Process started = Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
                if (started != null)
                {
                    started.Dispose();
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("AutoUpdater.DownloadUpdate failed: " + e);
                if (dir != null)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception)
                    {
                        // best effort: the temp folder is left behind
                    }
                }
                return false;
            }
        }

        private static UpdateInfoEventArgs Check(string appCast, Version installed)
        {
            var args = new UpdateInfoEventArgs { InstalledVersion = installed };
            try
            {
                var appCastUri = new Uri(appCast);
                string xml;
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    xml = client.DownloadString(appCastUri);
                }

                var doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode item = doc.DocumentElement != null && doc.DocumentElement.Name == "item"
                    ? doc.DocumentElement
                    : doc.SelectSingleNode("//item");
                if (item == null)
                {
                    throw new InvalidDataException("The appcast has no <item> element.");
                }

                string version = Text(item, "version");
                if (string.IsNullOrEmpty(version))
                {
                    throw new InvalidDataException("The appcast has no <version>.");
                }
                args.CurrentVersion = version;
                args.DownloadURL = Absolute(appCastUri, Text(item, "url"));
                args.ChangelogURL = Text(item, "changelog");

                string mandatory = Text(item, "mandatory");
                bool feedMandatory;
                bool.TryParse(mandatory, out feedMandatory);
                args.Mandatory.Value = feedMandatory;

                Version current = Version.Parse(version);
                args.IsUpdateAvailable = installed == null || Normalize(current) > Normalize(installed);
            }
            catch (Exception e)
            {
                args.IsUpdateAvailable = false;
                args.Error = e;
            }
            return args;
        }

        private static string Text(XmlNode item, string name)
        {
            XmlNode node = item.SelectSingleNode(name);
            return node == null ? null : node.InnerText.Trim();
        }

        // A relative <url> is taken relative to the appcast's address.
        private static string Absolute(Uri appCastUri, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            Uri result;
            if (Uri.TryCreate(value, UriKind.Absolute, out result))
            {
                return value;
            }
            return Uri.TryCreate(appCastUri, value, out result) ? result.AbsoluteUri : value;
        }

        // Missing parts count as 0, so "1.2" and "1.2.0.0" compare equal.
        private static Version Normalize(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }
    }
}
