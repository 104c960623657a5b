/*
 * Keeps one shared DataAccess that holds the open SQLite connection and the current session's
 * user, token, store and kiosk. InitDB must run before DbConn is used: it builds a database path
 * per architecture under the common application data folder, creates the folders and file if the
 * file is absent, and opens the connection. It runs SetupDatabase only for a newly created file,
 * then makes sure CustomItem has a Price column. The role checks read Store.RoleId, so Store must
 * be set before they are called.
 */
using System;
using System.Data.SQLite;
using System.IO;
using MelbeZa.Model;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        private static DataAccess _instance;

        private SQLiteConnection _dbConn;
        public SQLiteConnection DbConn => _dbConn;

        public User User { get; set; }
        public UserToken Token { get; set; }
        public Store Store { get; set; }
        public Kiosk Kiosk { get; set; }

        private DataAccess() { }

        /// <summary>
        /// Creates the single instance on first read; the private constructor stops other code from
        /// making more.
        /// </summary>
        public static DataAccess Instance => _instance ?? (_instance = new DataAccess());

        /// <summary>
        /// Store and RoleId must not be null, and matching is case-sensitive, so "ow" fails.
        /// </summary>
        public bool IsSupervisor()
        {
            return Instance.Store.RoleId.Equals("OW") ||
                   Instance.Store.RoleId.Equals("SP") ||
                   Instance.Store.RoleId.Equals("AS");
        }

        /// <summary>
        /// Accepts the same codes as IsSupervisor, plus PS.
        /// </summary>
        public bool IsSupervisorOrSeniorStaff()
        {
            return Instance.Store.RoleId.Equals("OW") ||
                   Instance.Store.RoleId.Equals("SP") ||
                   Instance.Store.RoleId.Equals("AS") ||
                   Instance.Store.RoleId.Equals("PS");
        }

        public void InitDB()
        {
            int specialFolder = (int)Environment.SpecialFolder.CommonApplicationData;
            // Any path without "x86" maps to x64, giving each build its own file, e.g.
            // ...\bin\x86\App.exe uses ...\MelbeZa\x86\MelbeZa2.SQLite.
            string arch = System.Windows.Application.ResourceAssembly.Location.Contains("x86") ? "x86" : "x64";
            string appDataFolder = Environment.GetFolderPath((Environment.SpecialFolder)specialFolder);
            string filePath = appDataFolder + @"\MelbeZa\" + arch + @"\MelbeZa2.SQLite";
            bool isNewDB = false;

            if (!File.Exists(filePath))
            {
                if (!Directory.Exists(appDataFolder + @"\MelbeZa"))
                {
                    Directory.CreateDirectory(appDataFolder + @"\MelbeZa");
                }
                if (!Directory.Exists(appDataFolder + @"\MelbeZa\" + arch))
                {
                    Directory.CreateDirectory(appDataFolder + @"\MelbeZa\" + arch);
                }

                SQLiteConnection.CreateFile(filePath);
                // Lets schema setup run once, only after the connection opens.
                isNewDB = true;
            }

            _dbConn = new SQLiteConnection($"Data Source={filePath};Version=3");

            // set password
            _dbConn.SetPassword("DB_PASSWORD_PLACEHOLDER");
            _dbConn.Open();

            if (isNewDB)
            {
                SetupDatabase();
            }

            // Runs on every start, so older databases gain the column too.
            EnsureCustomItemPriceColumn();
        }

        private void EnsureCustomItemPriceColumn()
        {
            try
            {
                // Existing rows take Price 0 from the default.
                _dbConn.ExecuteNonQuery(
                    "ALTER TABLE CustomItem ADD COLUMN Price DECIMAL NOT NULL DEFAULT 0", null);
            }
            catch
            {
                // Column already exists
            }
        }
    }
}
