/*
 * Picks cash-flow attachments (PDF, PNG, JPG, JPEG) through the inherited SelectFilesDialog helper
 * and checks a selection before it is used. ValidateFilesCashFlow first rejects the batch if any
 * file is over the size limit, then rejects it if these files plus those already held would exceed
 * seven. It returns an error text, or null when the files pass.
 */
using System.IO;
using Microsoft.Win32;
namespace MelbeZa.Helper
{
    public class CashflowFiledialog : FileDialog
    {
        private const string Cashflowformat = "Supported|*.pdf;*.png;*.jpg;*.jpeg";

        public static string[] SelectFilesCashFlow(bool multiselect_)
        {
            if(multiselect_)
            {
                return SelectFilesDialog(Cashflowformat, true);
            }
            // In single-select mode only the first path is returned, and a null result is passed
            // through unchanged.
            string[] result = SelectFilesDialog(Cashflowformat, false);
            if(result == null)
            {
                return null;
            }
            return new string[] { result[0] };
        }

        public static string MoreThan4MB(string[] filenames_)
        {
            //Cek file lebih dari 4MB
            foreach (string filename_ in filenames_)
            {
                // The limit is 4,000,000 bytes, which is less than 4 MiB (4,194,304). The first
                // file over it ends the scan.
                if (new FileInfo(filename_).Length > 4000000)
                {
                    return "More Than 4MB";
                }
            }
            return null;
        }

        public static string ValidateFilesCashFlow(string[] filenames_, int filestotal_)
        {
            string moreThan4MB = MoreThan4MB(filenames_);

            //Jika lebih dari 4MB
            if (moreThan4MB != null)
            {
                return moreThan4MB;
            }

            //Cek Jumlah maksimal file
            string res = null;
            // Example: 5 files already attached plus 3 new ones gives 8 > 7, so the batch is
            // rejected, while 4 + 3 = 7 passes.
            if (filestotal_ + filenames_.Length > 7)
            { res = "More Than 7 Files"; }

            //Jika lebih dari 7 file
            if (res != null)
            {
                return res;
            }

            return null;
        }
    }
}
