/*
 * Resolves per-user data folders for the application. Until InitializeProfileFolders sets a
 * company\title\type suffix, both folder properties return the executable's directory. Afterwards
 * they return the matching special folder followed by that suffix. Every returned path ends with a
 * backslash.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Environment = System.Environment;

namespace TORLAFEN.API
{
    public class FolderInfo
    {
        private static string _appFolderPart = string.Empty;

        public static string AppDataFolder
        {
            get { return GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        // Per user apps settings
        public static string AppLocalDataFolder
        {
            get { return GetFolderPath(Environment.SpecialFolder.LocalApplicationData); }
        }

        public static void InitializeProfileFolders(string appTitle, string appType, string companyName)
        {
            // Empty strings are rejected just like nulls, and the exception carries no parameter
            // name.
            if (string.IsNullOrEmpty(appTitle) || string.IsNullOrEmpty(appType) || string.IsNullOrEmpty(companyName))
                throw new ArgumentNullException();

            _appFolderPart = companyName + @"\" + appTitle + @"\" + appType + @"\";
        }

        private static string GetFolderPath(Environment.SpecialFolder specialFolder)
        {
            return string.IsNullOrEmpty(_appFolderPart)
                       ? (Path.GetDirectoryName(Application.ExecutablePath) + "\\")
                       : (Environment.GetFolderPath(specialFolder) + @"\" + _appFolderPart);
        }
    }
}
