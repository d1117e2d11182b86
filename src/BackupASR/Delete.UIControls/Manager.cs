/*
 * Static helpers that append timestamped lines to a log in the temp folder, take the last name of
 * a path, and escape or unescape a name as URI data.
 */
using System;
using System.IO;

namespace Delete.UIControls
{
    public class Manager
    {
        // TRUE or DFS: the development log is written
        public static string DevLog = "FALSE";

        public static void WriteLog(string sMessage, int iLevel)
        {
            try
            {
                // Level 0 messages skip the DevLog check; any other level is written only when
                // DevLog is TRUE or DFS, in any letter case.
                if (iLevel != 0 && DevLog.ToUpper() != "TRUE" && DevLog.ToUpper() != "DFS")
                {
                    return;
                }
                string sLogFile = Path.Combine(Path.GetTempPath(), "RBDelete.log");
                File.AppendAllText(sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sMessage + Environment.NewLine);
            }
            catch (Exception e)
            {
            }
        }

        public static string GetUpOneFolderLevel(string sDir)
        {
            // Splits on both slash kinds and drops empty parts, so "C:\a\b\" gives "b", and a path
            // made only of slashes gives "".
            string[] sFolders = sDir.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (sFolders.Length == 0)
            {
                return "";
            }
            return sFolders[sFolders.Length - 1];
        }

        public static string ConvertSPWebsite(string sName, bool bFromFileName)
        {
            if (bFromFileName == true)
            {
                return Uri.UnescapeDataString(sName);
            }
            return Uri.EscapeDataString(sName);
        }
    }
}
