/*
 * Appends log entries as text blocks to a file. The file path is formatted with a "date" value set
 * to the current time, so a format that uses the date switches files when the formatted path
 * changes. Write opens or reopens the stream through EnsureFileStream, then writes a timestamp, an
 * optional location or stack trace, the message and any extra data, and flushes. The stream stays
 * open between writes; Idle and Dispose close it, and the next Write opens the file again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class FileLogger : ILogger, IDisposable
    {
        #region Constructor

        public FileLogger(string logFilePathFormat)
        {
            _logFilePathFormat = logFilePathFormat;
        }

        #endregion Constructor

        public void Write(LogHelper.Entry entry)
        {
            var filePath = EnsureFileStream();

            // If writing fails, the stream is reopened for the same path instead of rethrowing,
            // and the failed entry is not written again.
            try
            {
                // Local time with six fractional digits of a second.
                _currentTextWriter.WriteLine("Timestamp: {0:yyyy-MM-dd HH:mm:ss.ffffff}", entry.DateTime.LocalDateTime);
                switch (entry.LoggingStackTraceMode)
                {
                    case LoggingStackTraceMode.Location:
                        // Location mode reads only the method of the first captured stack frame.
                        var mi = entry.StackFrames[0].GetMethod();
                        _currentTextWriter.WriteLine("Location: {0}.{1}", mi.DeclaringType?.Name, mi.Name);
                        break;
                    case LoggingStackTraceMode.StackTrace:
                        _currentTextWriter.WriteLine("StackTrace: {0}", entry.StackTrace);
                        break;
                }
                _currentTextWriter.WriteLine("Message: {0}", entry.Message);
                if (entry.Data != null)
                {
                    foreach (var pair in entry.Data)
                    {
                        if (pair.Key == "StackTrace")
                        {
                            // Don't log the stack trace twice
                        }
                        else _currentTextWriter.WriteLine("{0}: {1}", pair.Key, pair.Value);
                    }
                }
                _currentTextWriter.WriteLine();
                _currentTextWriter.WriteLine();
                _currentTextWriter.Flush();
            }
            catch
            {
                // Opening up a new file stream is useful because the log file might have been deleted or a new day started
                RecreateFileStream(filePath);
            }
        }

        public void Idle()
        {
            Dispose();
            // Clearing the path forces the next Write to reopen the file even when the formatted
            // path is unchanged.
            _currentFilePath = null;
        }


        public void Dispose()
        {
            if (_currentFileStream != null)
            {
                try
                {
                    _currentFileStream.Close();
                    _currentFileStream = null;
                } catch { }
            }

            if (_currentTextWriter != null)
            {
                try
                {
                    _currentTextWriter.Close();
                    _currentTextWriter = null;
                } catch { }
            }
        }


        #region privates

        private string _currentFilePath;
        private FileStream _currentFileStream;
        private TextWriter _currentTextWriter;
        private readonly string _logFilePathFormat;

        private string EnsureFileStream()
        {
            var actualLogFilePath = _logFilePathFormat.Format(new Dictionary<string, object> { { "date", DateTime.Now } });
            // The path is formatted on every Write, but the stream is recreated only when the path
            // differs from the last one.
            if (_currentFilePath != actualLogFilePath)
            {
                RecreateFileStream(actualLogFilePath);
                _currentFilePath = actualLogFilePath;
            }
            return _currentFilePath;
        }

        private void RecreateFileStream(string filePath)
        {
            Dispose();
            // The open runs through FileHelper.Perform with error handlers built from the
            // "{name}_{number}{extension}" pattern and a new-folder handler. FileMode.Append keeps
            // earlier entries, and FileShare.Read lets other processes read the file meanwhile.
            FileHelper.Perform(filePath, FileOperationType.Write, fp =>
            {
                _currentFileStream = new FileStream(fp, FileMode.Append, FileAccess.Write, FileShare.Read);
                _currentTextWriter = new StreamWriter(_currentFileStream);
            }, FileHelper.CreateAlreadyUsedFileErrorHandler("{name}_{number}{extension}", null, FileHelper.CreateNewFolderErrorHandler(null)));
        }

        #endregion privates

    }
}
