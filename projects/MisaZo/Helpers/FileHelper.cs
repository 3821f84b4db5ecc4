using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MisaZo.Events;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Float, so sizes divide with fractions, e.g. 1536 / KB is 1.5.
        /// </summary>
        private const float KB = 1024;
        private const float MB = KB * 1024;

        /// <summary>
        /// The global error handler, used when no error handler is passed to a file operation.
        /// </summary>
        public static EventHandler<FileErrorEventArgs> FileErrorHandler;

        /// <summary>
        /// Creates an error handler which modifies the target file name so that no two processes try to access the same destination file.
        /// </summary>
        /// <param name="pattern">Specifies the pattern of the new file name. "name" and "extension" refer to the original target file path (which caused the error), "number" specifies the number of attempts.</param>
        /// <param name="nextHandler">Should we not be able to handle it, the event is passed on to this handler.</param>
        /// <returns></returns>
        public static EventHandler<FileErrorEventArgs> CreateAlreadyUsedFileErrorHandler(
            string pattern = "{name}_{number}{extension}",
            Func<string, bool> compareFiles = null,
            EventHandler<FileErrorEventArgs> nextHandler = null)
        {
            // Shared by every call of this handler. It keeps the first failing path, so each retry
            // numbers from the original name, not from the last renamed one; NumTries of 1 or less
            // starts a new file.
            string originalFilePath = null;
            return (s, e) =>
            {
                if (originalFilePath == null || e.NumTries <= 1)
                {
                    originalFilePath = e.FilePath;
                }
                // The HRESULT check covers sharing violations whose message is not the English
                // text.
                if (e.Exception is IOException && (e.Exception.Message.Contains("because it is being used by another process") || e.Exception.HResult == unchecked((int)0x80070020)))
                {
                    e.FilePath = Path.Combine(
                        Path.GetDirectoryName(originalFilePath),
                        pattern.Format(new Dictionary<string, object>
                        {
                            { "name", Path.GetFileNameWithoutExtension(originalFilePath) },
                            { "extension", Path.GetExtension(originalFilePath) },
                            { "number", e.NumTries}
                        }));
                    e.TryAgain = true;
                }
                else if(nextHandler != null)
                {
                    nextHandler(s, e);
                }
            };
        }

        /// <summary>
        /// Creates an error handler which modifies the target file name so that a new file can be created instead of overwriting an existing one.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="compareFiles"></param>
        /// <param name="nextHandler"></param>
        /// <returns></returns>
        public static EventHandler<FileErrorEventArgs> CreateExistingFileErrorHandler(
            string pattern = "{name} ({number}){extension}",
            Func<string, bool> compareFiles = null,
            EventHandler<FileErrorEventArgs> nextHandler = null)
        {
            string originalFilePath = null;
            return (s, e) =>
            {
                if (originalFilePath == null || e.NumTries <= 1)
                {
                    originalFilePath = e.FilePath;
                }
                // Relies on the English message text containing "exists".
                if (e.Exception is IOException && e.Exception.Message.Contains("exists"))
                {
                    // When compareFiles reports the files the same, nothing changes and
                    // nextHandler is not called.
                    var result = compareFiles != null ? compareFiles(e.FilePath) : false;
                    if (result)
                    {
                        // Skip this file. The incoming file is the exact same as the one already on disk
                    }
                    else
                    {
                        e.FilePath = Path.Combine(
                            Path.GetDirectoryName(originalFilePath),
                            pattern.Format(new Dictionary<string, object>
                            {
                                { "name", Path.GetFileNameWithoutExtension(originalFilePath) },
                                { "extension", Path.GetExtension(originalFilePath) },
                                { "number", e.NumTries}
                            }));
                        e.TryAgain = true;
                    }
                }
                else if (nextHandler != null)
                {
                    nextHandler(s, e);
                }
            };
        }

        /// <summary>
        /// Creates an error handler which will attempt to create the containing folder, before attempting to write to the file again.
        /// </summary>
        /// <param name="nextHandler">Should we not be able to handle it, the event is passed on to this handler.</param>
        /// <returns></returns>
        public static EventHandler<FileErrorEventArgs> CreateNewFolderErrorHandler(
            EventHandler<FileErrorEventArgs> nextHandler = null)
        {
            return (s, e) =>
            {
                if (e.Exception is IOException)
                {
                    // Retries only when the folder was missing before this handler created it.
                    // nextHandler runs for every error and may change TryAgain.
                    e.TryAgain = !Directory.Exists(Path.GetDirectoryName(e.FilePath));
                    DirectoryHelper.EnsurePathExists(Path.GetDirectoryName(e.FilePath));
                }
                if(nextHandler != null)
                {
                    nextHandler(s, e);
                }
            };
        }

        /// <summary>
        /// Creates an error handler which works with SCM to add the error-ed file if needed.
        /// </summary>
        /// <param name="folderScmCommands">Specifies the SCM command and arguments to run for each folder.</param>
        /// <param name="nextHandler">Should we not be able to handle it, the event is passed on to this handler.</param>
        /// <returns></returns>
        public static EventHandler<FileErrorEventArgs> CreateSCMFileErrorHandler(
            IEnumerable<FolderPathScmCommandMapping> folderScmCommands = null,
            EventHandler<FileErrorEventArgs> nextHandler = null)
        {
            return (s, e) =>
            {
                // The SCM command runs only on the first failure; a later failure of the same
                // operation goes to nextHandler.
                if (e.NumTries <= 1)
                {
                    // Falls back to the global mappings and keeps them in the captured parameter
                    // for later calls.
                    folderScmCommands = folderScmCommands ?? FolderPathScmCommandMappings;
                    // Longest folder first, so the most specific mapping wins.
                    foreach (var kvp in folderScmCommands.OrderByDescending(kvp => kvp.FolderPath.Length))
                    {
                        if (e.FilePath.StartsWith(kvp.FolderPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // ScmArguments is a format string taking the file path as {0}.
                            ShellHelper.Run(kvp.ScmCommand, new string[] { string.Format(kvp.ScmArguments, e.FilePath) });
                            e.TryAgain = true;
                            // A matched file skips nextHandler.
                            return;
                        }
                    }
                }
                if (nextHandler != null)
                {
                    nextHandler(s, e);
                }
            };
        }

        public static IEnumerable<FolderPathScmCommandMapping> FolderPathScmCommandMappings { get; set; }

        /// <summary>
        /// Writes the given bytes to the given file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bytes"></param>
        /// <param name="errorHandler"></param>
        /// <returns></returns>
        public static bool WriteAllBytes(string path, byte[] bytes, EventHandler<FileErrorEventArgs> errorHandler = null)
        {
            return Perform(path, FileOperationType.Write, p => File.WriteAllBytes(p, bytes), errorHandler ?? FileErrorHandler);
        }

        /// <summary>
        /// Lazy; ends at the reader's end and does not dispose the reader.
        /// </summary>
        public static IEnumerable<string> EnumerateLines(TextReader reader)
        {
            string line;
            while((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }

        public static IEnumerable<string> EnumerateLines(string filePath)
        {
            // Deferred: the file opens on the first MoveNext and closes when enumeration finishes
            // or the enumerator is disposed.
            using (var reader = File.OpenText(filePath))
            {
                foreach (var line in EnumerateLines(reader))
                    yield return line;
            }
        }

        public static string GetFileSizeString(long fileSize)
        {
            // e.g. 1536 gives "1.5 KB" and 1048576 gives "1 MB", as #.# drops a zero fraction;
            // under 1024 it shows bytes.
            if (fileSize >= MB)
            {
                return string.Format("{0:#.#} MB", fileSize / MB);
            }
            else if (fileSize >= KB)
            {
                return string.Format("{0:#.#} KB", fileSize / KB);
            }
            else
            {
                return string.Format("{0} bytes", fileSize);
            }
        }

        public static void MoveAndSetSecurity(string source, string destination)
        {
            File.Move(source, destination);
            var destinationSec = File.GetAccessControl(destination);
            // A moved file keeps its explicit rules; turning protection off lets it inherit rules
            // from the destination folder.
            destinationSec.SetAccessRuleProtection(false, false);
            File.SetAccessControl(destination, destinationSec);
        }

        public static bool Perform(string filePath, FileOperationType operationType, Action<string> operation, EventHandler<FileErrorEventArgs> errorHandler = null)
        {
            // We need to be able to suppress the global file error handler on a call-by-call basis.
            // So if no error handler is specified, use the global one.
            errorHandler = errorHandler ?? FileErrorHandler;
            return FlowHelper.PerformUnreliableAction(
                () => operation(filePath),
                (numTries, ex) =>
                {
                    var fileErrorEventArgs = new FileErrorEventArgs(filePath, operationType, ex, numTries);
                    if(errorHandler != null)
                    {
                        // The sender is always null.
                        errorHandler(null, fileErrorEventArgs);
                    }
                    // Pass back any changes that can be used if the operation needs to be re-tried
                    filePath = fileErrorEventArgs.FilePath;
                    // TryAgain is handed back to PerformUnreliableAction as its answer on
                    // retrying.
                    return fileErrorEventArgs.TryAgain;
                });
        }

        /// <summary>
        /// Tries to delete the given file.
        /// </summary>
        /// <param name="fileToDelete"></param>
        /// <returns>True if success, False if throws</returns>
        public static bool TryDeleteFile(string fileToDelete)
        {
            try
            {
                // A missing or empty path counts as success; only an exception gives false.
                if (!string.IsNullOrEmpty(fileToDelete) && File.Exists(fileToDelete))
                {
                    File.Delete(fileToDelete);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the given string to the given file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="text"></param>
        /// <param name="errorHandler"></param>
        /// <returns></returns>
        public static bool WriteAllText(string path, string text, EventHandler<FileErrorEventArgs> errorHandler = null)
        {
            return Perform(path, FileOperationType.Write, p => File.WriteAllText(p, text), errorHandler ?? FileErrorHandler);
        }
    }
}
