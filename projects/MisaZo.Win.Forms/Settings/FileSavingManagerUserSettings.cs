/*
 * Settings holding recent file paths, starting empty, and a limit of 25 in NumRecentFiles; nothing
 * here trims the list to that limit.
 */
using System.Collections.Generic;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Settings
{
    [SettingsStorage]
    public class FileSavingManagerUserSettings
    {
        public FileSavingManagerUserSettings()
        {
            RecentFilePaths = new List<string>();
            NumRecentFiles = 25;
        }

        public IList<string> RecentFilePaths { get; set; }
        public int NumRecentFiles { get; set; }
    }
}
