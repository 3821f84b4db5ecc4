/*
 * Carries the details of a failed file operation to event handlers: path, operation kind,
 * exception and try count. Handlers can set TryAgain, and may also change FilePath and NumTries.
 */
using System;
using MisaZo.Enums;

namespace MisaZo.Events
{
    public class FileErrorEventArgs : EventArgs
    {
        public FileErrorEventArgs(string filePath, FileOperationType operationType, Exception exception, int numTries)
        {
            FilePath = filePath;
            OperationType = operationType;
            Exception = exception;
            NumTries = numTries;
        }
        
        public string FilePath { get; set; }
        public FileOperationType OperationType { get; private set; }
        public Exception Exception { get; private set; }
        public int NumTries { get; set; }

        public bool TryAgain { get; set; }
    }
}
