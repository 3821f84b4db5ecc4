/*
 * Settings holding the find and replace histories as two lists, both created empty so neither is
 * null after construction.
 */
using System.Collections.Generic;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Settings
{
    [SettingsStorage]
    public class FindReplaceUserSettings
    {
        public FindReplaceUserSettings()
        {
            FindMRU = new List<string>();
            ReplaceMRU = new List<string>();
        }

        public IList<string> FindMRU { get; set; }
        public IList<string> ReplaceMRU { get; set; }
    }
}
