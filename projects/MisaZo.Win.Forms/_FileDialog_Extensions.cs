/*
 * Sets a FileDialog's Filter from FileDialogFilter entries, and ties its starting folder to a
 * stored setting that is read on setup and saved after each accepted file.
 */
using System;
using System.Windows.Forms;

using MisaZo.Types;
using MisaZo.Win.Forms.Types;
using System.Collections.Generic;
using System.IO;
using MisaZo.Win.Settings;

public static class _FileDialog_Extensions
{
    public static void SetFilters(this FileDialog This, IEnumerable<FileDialogFilter> filters)
    {
        // A filter named Images with masks *.png and *.jpg gives Images (*.png,
        // *.jpg)|*.png;*.jpg, the text-and-pattern pair FileDialog.Filter expects.
        This.Filter = filters.ToDelimitedString("|", (sb, f) =>
        {
            sb.Append(f.Name);
            sb.Append(" (");
            sb.AppendDelimited(f.Masks, ", ", m => sb.Append(m));
            sb.Append(")|");
            sb.AppendDelimited(f.Masks, ";", m => sb.Append(m));
        });
    }

    public static void BindInitialDirectory(this FileDialog This, Func<string> getInitialDirectory, Action<string> setInitialDirectory)
    {
        This.InitialDirectory = getInitialDirectory();
        // The handler stays attached, so every accepted file stores its folder and saves the
        // settings again.
        This.FileOk += (s, e) =>
        {
            setInitialDirectory(Path.GetDirectoryName(This.FileName));
            SettingsProvider.Save();
        };
    }
}
