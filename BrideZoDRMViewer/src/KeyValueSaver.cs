/*
 * Stores string key/value pairs in an inputs.yaml file under LocalApplicationData. Each read or
 * save opens a fresh Settings over that file, so a read sees anything saved earlier, even from
 * another instance. The constructor creates the folder so that later writes have a place to go.
 */
using SettingsProvider;
using System;

namespace BrideZo_DRM_Viewer
{
    public class KeyValueSaver
    {
        
        private string saveFileName;
        private string saveFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrideZo", "PDFe Reader");
        public KeyValueSaver()
        {
            if (!System.IO.Directory.Exists(saveFolder))
            {
                System.IO.Directory.CreateDirectory(saveFolder);
            }
            saveFileName = System.IO.Path.Combine(saveFolder,"inputs.yaml");
        }
        
        /// <summary>
        /// The result is always true; any failure inside Settings is raised as an exception instead
        /// of returning false.
        /// </summary>
        public bool SaveSetting(string key, string value)
        {
            Settings s = new Settings(saveFileName);

            s.SaveSetting(key, value);
            s.SaveToDisk();

            return true;
        }

        public string ReadSetting(string key, string defaultValue="")
        {
            Settings s = new Settings(saveFileName);              
          // The stored value is converted with ToString, so the defaultValue is returned when the
          // key is absent.
          return  s.GetSetting(key, defaultValue).ToString();
        }

    }
}
