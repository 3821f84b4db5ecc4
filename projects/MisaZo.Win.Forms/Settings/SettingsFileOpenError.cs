/*
 * Builds chainable handlers for file errors: each handler either sets TryAgain on the event args
 * or passes the error to nextHandler, if one is given. A chain such as
 * CreateWriteReadOnlyHandler(CreateStandardHandler()) first offers to clear a read-only flag on a
 * failed write and otherwise falls back to the generic retry prompt.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Events;

namespace MisaZo.Win.Forms.Settings
{
    public static class SettingsFileOpenError
    {
        public static EventHandler<FileErrorEventArgs> CreateStandardHandler(EventHandler<FileErrorEventArgs> nextHandler = null)
        {
            return (s, e) =>
            {
                string operationText;
                // Maps the operation to message wording, so a failed Write reads "The file could
                // not be written."; any other operation gets a generic phrase.
                switch (e.OperationType)
                {
                    case FileOperationType.Read:
                        operationText = "could not be read";
                        break;
                    case FileOperationType.Write:
                        operationText = "could not be written";
                        break;
                    case FileOperationType.Delete:
                        operationText = "could not be deleted";
                        break;
                    default:
                        operationText = "operation could not be performed";
                        break;
                }

                if (MessageBox.Show($"The file {operationText}.\r\n\r\nFile name: {e.FilePath}\r\nError: {e.Exception.Message}\r\n\r\nDo you want to try again?",
                        "Settings",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    e.TryAgain = true;
                }
                else nextHandler?.Invoke(s, e);
            };
        }

        public static EventHandler<FileErrorEventArgs> CreateWriteReadOnlyHandler(EventHandler<FileErrorEventArgs> nextHandler = null)
        {
            return (s, e) =>
            {
                // Short-circuit order matters: the prompt appears only for a write to an existing
                // file that carries the ReadOnly attribute. Any other case, or a No answer, goes
                // to nextHandler.
                if ((e.OperationType == FileOperationType.Write) &&
                    File.Exists(e.FilePath) &&
                    File.GetAttributes(e.FilePath).HasFlag(FileAttributes.ReadOnly) &&
                    (MessageBox.Show($"The file could not be written because it was marked read only.\r\n\r\nFile name: {e.FilePath}\r\nError: {e.Exception.Message}\r\n\r\nDo you want to overwrite it anyways?",
                         "File error",
                         MessageBoxButtons.YesNo) == DialogResult.Yes))
                {
                    // Clears only the ReadOnly bit, keeping the file's other attributes, before
                    // asking for a retry.
                    File.SetAttributes(
                        e.FilePath,
                        File.GetAttributes(e.FilePath) & (~FileAttributes.ReadOnly));
                    e.TryAgain = true;
                }
                else nextHandler?.Invoke(s, e);
            };
        }
    }
}
