// Small working replacement for AutoUpdater.NET: reads the version XML at an address in the
// background and, when its version is newer than the installed one, offers the download.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        public static Version InstalledVersion { get; set; }

        public static void Start(string url)
        {
            Task.Run(() =>
            {
                try
                {
                    XElement item = XDocument.Parse(new WebClient().DownloadString(url)).Root;
                    var version = new Version((string)item.Element("version"));
                    var download = (string)item.Element("url");
                    if (InstalledVersion != null && version <= InstalledVersion)
                        return;
                    if (MessageBox.Show($"Version {version} is available. Download it now?", "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        Process.Start(download);
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
