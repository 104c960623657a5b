using System;
using System.IO;

namespace MelbeZa.Model.report
{
    /// <summary>
    /// Where the custom receipt's data set is written for the report: CustomData.xml in the data
    /// folder, CommonApplicationData\MelbeZa\x86 or \x64 as Utility's files.
    /// </summary>
    public static class DataCustomReport
    {
        /// <summary>
        /// The file's path, its folder made if missing; "" when the folder can't be had.
        /// </summary>
        public static string PathCustomData()
        {
            try
            {
                string arch = System.Windows.Application.ResourceAssembly.Location.Contains("x86") ? "x86" : "x64";
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelbeZa", arch);
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "CustomData.xml");
            }
            catch
            {
                return "";
            }
        }
    }
}
