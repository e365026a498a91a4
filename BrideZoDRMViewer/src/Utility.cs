/*
 * Static helpers and one instance method. They provide the build number, register the pdfereader
 * URL scheme under HKEY_CLASSES_ROOT so Windows launches this executable with the URL as an
 * argument, and give a rough check for HTML. The update check compares an integer downloaded from
 * the server with the build number.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.VisualBasic;
using RestSharp;
using System.Threading;

namespace BrideZo_DRM_Viewer
{
    public class Utility
    {
        public Utility()
        {
            
        } 
        /// <summary>
        /// This is returned as a string; callers parse it to an integer (2009).
        /// </summary>
        public static string GetBuildNumber()
        {
            return "2009";
        }
        /// <summary>
        /// Every error is swallowed, for example when there is no permission to write to
        /// HKEY_CLASSES_ROOT, so startup carries on.
        /// </summary>
        public static void RegisterUrlSchema()
        {
            try
            {
                string urlSchemaName = "pdfereader";
                RegistryKey key;
                key = Registry.ClassesRoot.CreateSubKey(urlSchemaName);
                // The "URL: ... Protocol" default value and the empty "URL Protocol" value
                // together mark the key as a URL protocol handler under the Windows convention.
                key.SetValue("", "URL: " + urlSchemaName + " Protocol");
                key.SetValue("URL Protocol", "");

                RegistryKey skey = key.CreateSubKey(@"shell\open\command");
                // MainModule.FileName is an absolute path, so Path.Combine returns it unchanged.
                string filepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Process.GetCurrentProcess().MainModule.FileName);
                // Windows replaces %1 with the launching URL, which then arrives in App_Startup's
                // arguments.
                skey.SetValue("*", "\"" + filepath + "\" \"%1\"");
                skey.SetValue("", "\"" + filepath + "\" \"%1\"");

                //Close Registry keys
                skey.Close();
                key.Close();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns true if the text contains any "&lt;...&gt;" sequence; "Expired
        /// &lt;b&gt;now&lt;/b&gt;" gives true and "a &lt; b" gives false. A null input throws
        /// inside IsMatch and yields false.
        /// </summary>
        public static bool IsStringHTML(string test)
        {
            try
            {
                Regex reg = new Regex("<[^>]+>");
                return reg.IsMatch(test);
            }
            catch (Exception)
            {
                return false;
            }
            
        }
        private string baseUrl = "https://downloads.example/";        
        private string endpoint = "readerversion.xml";

        /// <summary>
        /// Both values are parsed as integers, with 0 used when parsing fails. An update is
        /// reported only if the remote number is strictly greater; remote "2010" gives (true,
        /// 2010), while "2009" or non-numeric text gives (false, 0). Any exception also gives
        /// (false, 0).
        /// </summary>
        public async Task<Tuple<bool, int>> isUpdateAvailable()
        {
            try
            {
                var client = new RestClient(baseUrl);
                var request = new RestRequest(endpoint, Method.GET);
                var response = await client.ExecuteGetAsync(request, new CancellationToken());
                string newVersion = response.Content;
                int oldVersionNum;

                if (!int.TryParse(Utility.GetBuildNumber(), out oldVersionNum))
                {
                    oldVersionNum = 0;
                }
                int newVersionNum;
                if (!int.TryParse(newVersion, out newVersionNum))
                {
                    newVersionNum = 0;
                }

                if (newVersionNum > oldVersionNum)
                {
                    return new Tuple<bool, int>(true, newVersionNum);
                }

                return new Tuple<bool, int>(false, 0);
            }
            catch(Exception)
            {
                return new Tuple<bool, int>(false, 0);
            }
        }
    }
}
