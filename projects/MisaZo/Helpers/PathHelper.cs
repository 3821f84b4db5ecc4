using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace MisaZo.Helpers
{
  /// <summary>
  /// A set of methods that allow for working with file and directory names
  /// </summary>
  public static class PathHelper
  {
    private static readonly Char[] _possibleDelimiters = { '/', '\\' };

    /// <summary>
    /// Combines specified paths.
    /// </summary>
    /// <param name="paths">An array of paths to combine.</param>
    /// <returns>The combined path.</returns>
    public static String Combine(params String[] paths)
    {
      if (paths.Length < 2)
        throw new ArgumentException("Path list has to contain at least 2 parameters.");

      var delims = new Char[paths.Length];
      Char delim = '\0';
      for (int i = 0; i < paths.Length; ++i)
      {
        String path = paths[i];
        if (path is null || path == ".")
          continue;
        delims[i] = GetDelimiter(path);
        if (delims[i] != '\0')
        {
          if (delim == '\0')
            delim = delims[i];
          else if (delim != delims[i])
            throw new ArgumentException("Paths with differing delimiters can not be combined.");
        }
      }

      // Always use Microsoft delimiters when none is found.
      if (delim == '\0')
      {
        delim = '\\';
      }

      var sb = new StringBuilder();
      var first = true;
      foreach (var path in paths)
      {
        if (String.IsNullOrEmpty(path) || path == ".")
        {
          continue;
        }

        var beg = 0;
        var len = path.Length;
        var loop = true;
        while (loop)
        {
          loop = false;

          // Check for paths with double right slashes ("\\")
          if (beg < path.Length - 1 && path[beg] == delim && !first)
          {
            beg += 1;
            loop = true;
          }
          else if (beg < path.Length - 2 && path[beg] == '.' && path[beg + 1] == delim)   // Check for paths with a leading ".\"
          {
            beg += 2;
            loop = true;
          }
          else if (beg < path.Length - 3 && path[beg] == '.' && path[beg + 1] == '.' && path[beg + 2] == delim)     // Check for paths with a leading "..\"
          {
            var index = sb.LastIndexOf(delim.ToString());
            if (index == -1)
            {
              if (sb.Length == 0)
                throw new Exception("Found '..' when path is empty.");
              index = 0;
              first = true;
            }
            else
            {
              if (sb.Length == 1)
                throw new Exception("Found '..' when path is empty.");
            }
            beg += 3;
            loop = true;
            sb.Remove(index, sb.Length - index);
          }
        }

        if (len > beg)
        {
          if (first)
            first = false;
          else if (sb.Length == 0 || sb[sb.Length - 1] != delim)
            sb.Append(delim);
          sb.AppendSubstring(path, beg, len - beg);
        }
      }

      return sb.ToString();
    }

    private static Char GetDelimiter(String path)
    {
      var twoUsed = true;
      foreach (var delim in _possibleDelimiters)
      {
        if (!path.Contains(delim))
          twoUsed = false;
      }
      if (twoUsed)
        throw new ArgumentException($"The path '{path}' contains more than one type of delimiters (ie., only '/' or '\\' - not both).");

      foreach (var delim in _possibleDelimiters)
      {
        if (path.Contains(delim))
          return delim;
      }

      return '\0';
    }

    private static readonly ConcurrentDictionary<String, Regex> _maskRegexes = new();
    /// <summary>
    /// Indicates whether the specified path fits the specified file mask.
    /// </summary>
    /// <param name="filePath">The file path to match</param>
    /// <param name="fileMask">The mask to match against</param>
    /// <returns>True if the path is matched by the mask, otherwise false</returns>
    public static Boolean FitsMask(String filePath, String fileMask)
    {
      var regexPattern = _maskRegexes.GetOrAdd(fileMask, dummy =>
      {
        var sb = new StringBuilder("^");

        foreach (var c in fileMask)
        {
          switch (c)
          {
            case '.':
              sb.Append("\\.");
              break;
            case '*':
              sb.Append(".*");
              break;
            case '?':
              sb.Append(".");
              break;
            default:
              sb.Append(Regex.Escape(c.ToString()));
              break;
          }
        }

        sb.Append("$");

        return new Regex(sb.ToString(), RegexOptions.IgnoreCase);
      });

      return regexPattern.IsMatch(filePath);
    }

    /// <summary>
    /// Gets the file name with the specified number of folders from the specified full path.
    /// </summary>
    /// <param name="fullPath">The full path (ie., "c:\something\anotherthing\whatever\file.txt").</param>
    /// <param name="numFolders">The number of folders to be included from the full path (ie., 2).</param>
    /// <returns>A string (ie., anotherthing\whatever\file.txt.</returns>
    public static String GetFileNameWithFolders(String fullPath, Int32 numFolders)
    {
      var result = new StringBuilder();

      var folders = 0;
      for (int i = fullPath.Length - 1; i >= 0; --i)
      {
        if (fullPath[i] == '/' || fullPath[i] == '\\')
        {
          ++folders;

          if (folders > numFolders)
            break;
        }
        result.Insert(0, fullPath[i]);
      }

      return result.ToString();
    }

    public static FileInfo GetTempFile() => new FileInfo(Path.GetTempFileName());

    public static DirectoryInfo GetTempFolder() => new DirectoryInfo(Path.GetTempPath());
  }
}
