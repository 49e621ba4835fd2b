/*
 * Exposes a few environment locations as static properties, and appends a directory to this
 * process's PATH.
 */
using System;
using System.Windows.Forms;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    public static class Directories
    {
        public static string SystemDirectory
        {
            get { return Environment.SystemDirectory; }
        }

        public static string UserProfile
        {
            get { return Environment.GetEnvironmentVariable("USERPROFILE"); }
        }

        public static void AddToPath(string directory)
        {
            // The new directory goes after the existing entries, joined by a semicolon. Setting
            // the variable this way changes only the current process's environment.
            string new_path = string.Format("{0};{1}", Environment.GetEnvironmentVariable("PATH"), directory);
            Environment.SetEnvironmentVariable("PATH", new_path);
        }

        public static string MyDocuments
        {
            get { return Environment.GetEnvironmentVariable("USERPROFILE") + "\\My Documents"; }
        }
    }
}
