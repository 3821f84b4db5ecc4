/*
 * Prepares process-wide services before the UI starts: it loads settings, installs a file error
 * handler, and sets the delegates used to open database connections. Then it runs MainForm on an
 * STA thread.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using TELLAVEL.GoodSql.Data.Helpers;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Settings;
using MisaZo.Win.Settings;

namespace TELLAVEL.GoodSql
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Must run first: the next statement reads FolderPathScmCommandMappings from the
            // loaded settings.
            SettingsProvider.Load(SettingsStorageMode.AppDataFolder);

            FileHelper.FileErrorHandler = FileHelper.CreateSCMFileErrorHandler(SettingsProvider<Settings>.Settings.FolderPathScmCommandMappings,
                SettingsFileOpenError.CreateWriteReadOnlyHandler(SettingsFileOpenError.CreateStandardHandler(null)));

            // Both the sync and async openers pass the impersonation credential taken from the
            // connection string into Open.
            ConnectionOpenHelper.OpenConnectionAction = (ConnectionString connStr, IDbConnection conn) =>
                conn.Open(ConnectionStringHelper.GetImpersonateCredential(connStr));
            ConnectionOpenHelper.OpenConnectionActionAsync = async (ConnectionString connStr, DbConnection conn) =>
                await conn.OpenAsync(ConnectionStringHelper.GetImpersonateCredential(connStr));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
