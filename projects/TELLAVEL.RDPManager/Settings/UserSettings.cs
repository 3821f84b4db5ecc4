/*
 * Holds the user settings persisted to a file: tree items, action definitions, default credentials
 * and main window placement.
 */
using System.Collections.Generic;
using System.Net;

using MisaZo.Types;
using MisaZo.Win.Settings;

namespace TELLAVEL.RDPManager.Settings;

[SettingsStorage(SettingsStorageMode.File)]
public class UserSettings
{
    public UserSettings()
    {
        // Collections and window settings start non-null so a fresh instance can be used before
        // anything is loaded.
        Items = new List<TreeItemBase>();
        MainForm = new();

        ActionDefinitions = new List<ActionDefinition>();
    }

    public IList<TreeItemBase> Items { get; set; }

    public IList<ActionDefinition> ActionDefinitions { get; set; }

    public NetworkCredential DefaultCredentials { get; set; }

    public WindowSettings MainForm { get; set; }
}
