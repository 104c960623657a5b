/*
 * Shows a Windows Forms open-file dialog with the given filter and multi-select setting, and
 * returns the chosen paths, or null when the dialog ends with anything other than OK.
 */
using System.Windows;
using Microsoft.VisualBasic;
using System.Timers;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace MelbeZa.Helper
{
    public class FileDialog
    {
        public static string[] SelectFilesDialog(string filter_, bool multiselect_)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = filter_;
            // FilterIndex counts from one, so the first filter pair is preselected.
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.Multiselect = multiselect_;

            var result = openFileDialog1.ShowDialog();

            if (result == DialogResult.OK)
            {
                return openFileDialog1.FileNames;
            }

            return null;
        }
    }
}
