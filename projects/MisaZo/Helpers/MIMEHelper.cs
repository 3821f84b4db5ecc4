/*
 * Two-way lookup between dotless file extensions and MIME types, filled once from "extension|mime"
 * lines until the first empty line; later duplicates overwrite earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace MisaZo.Helpers
{
  public static class MIMEHelper
  {
    private static readonly Dictionary<String, String> _extensionToMime = new();
    private static readonly Dictionary<String, String> _mimeToExtension = new();

    public static String GetMime(String extension)
    {
      extension ??= "";
      if (extension?.StartsWith(".") == true)
        extension = extension.Substring(1);
      // A null extension becomes empty and a leading dot is removed; unknown extensions map to
      // application/octet-stream.
      return _extensionToMime.GetByKeyOrDefault(extension) ?? "application/octet-stream";
    }

    public static String GetExtension(String mime)
    {
      // Unknown types throw KeyNotFoundException.
      return _mimeToExtension[mime];
    }

    private static void AddMapping(String extension, String mime)
    {
      _extensionToMime[extension] = mime;
      _mimeToExtension[mime] = extension;
    }

    static MIMEHelper()
    {
      using (var reader = new StringReader(ExtensionsMIMEs.Mappings))
      {
        String line;
        while (!String.IsNullOrEmpty(line = reader.ReadLine()))
        {
          var split = line.Split('|');
          AddMapping(split[0], split[1]);
        }
      }
    }
  }
}
