/*
 * Writes text and exception reports under the MelbeZa folder in the common application-data
 * directory. Write overwrites one fixed log file on each call. WriteError creates a timestamped
 * ERR file holding the message and stack trace of an exception and its first inner exception, and
 * it returns a status text instead of throwing. ShowErrorPath opens that folder through the shell.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MelbeZa.Helper
{
    public class MyTextLog
    {
        private static string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MelbeZa\MyTextLog.txt";
        private static string DataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MelbeZa";

        public static void Write(string str)
        {
            CekFolder();
            // WriteAllText replaces the previous contents, so the file holds only the latest
            // string.
            File.WriteAllText(FilePath, str);
        }

        private static void CekFolder()
        {
            // The folder is created only when the log file is missing and the folder does not
            // exist yet.
            if (!File.Exists(FilePath))
            {
                string s = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MelbeZa";
                if (!Directory.Exists(s))
                {
                    Directory.CreateDirectory(s);
                }
            }
        }

        private static void CekFolder(string path_)
        {
            //Jika File Ada, return/end
            if (File.Exists(path_))
            {
                return;
            }

            //Jika Folder Ada, return/end
            if (Directory.Exists(DataPath))
            {
                return;
            }

            //Buat Folder
            Directory.CreateDirectory(DataPath);
        }

        public static void ShowErrorPath()
        {
            Process t_process = new Process();
            t_process.StartInfo = new ProcessStartInfo()
            {
                FileName = DataPath
            };
            t_process.Start();
        }

        public static string WriteError(Exception ex_)
        {
            try
            {
                // The name has one-second resolution. Two errors in the same second therefore
                // share a file name, and the later one overwrites the earlier.
                string outputfp = DataPath + string.Format(@"\ERR-{0}.txt", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                CekFolder(outputfp);
                File.WriteAllText(outputfp, WriteMessage(ex_));
            }
            catch (Exception ex)
            {
                // If writing the report fails, the caller gets the message of that failure instead
                // of the original one.
                return ex.Message;
            }

            // On success the original message is returned with a "[f] " prefix.
            return string.Format("[f] {0}", ex_.Message);
        }

        public static string WriteMessage(Exception ex_)
        {
            string outputstr = "";
            outputstr += string.Format("Message :\n{0}", ex_.Message);
            outputstr += string.Format("\n\nStack :\n{0}", ex_.StackTrace);

            if (ex_.InnerException == null)
            {
                return outputstr;
            }

            // Only one level of inner exception is included. Deeper inner exceptions are left out.
            outputstr += string.Format("\n\nInner Message :\n{0}", (ex_.InnerException.Message));
            outputstr += string.Format("\n\nInner Stack :\n{0}", ex_.InnerException.StackTrace);

            return outputstr;
        }
    }
}
