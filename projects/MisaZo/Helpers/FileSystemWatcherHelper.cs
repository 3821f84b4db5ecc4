/*
 * Passes Changed events from a FileSystemWatcher on to a wrapped handler, filtered by each file's
 * last write time. Each path gets a record in one static dictionary shared by every wrapped
 * handler, and the record holds the last write time plus a tolerance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MisaZo.Helpers
{
    public static class FileSystemWatcherHelper
    {
        /// <summary>
        /// The default tolerance is TimeSpan.Zero, so any later write time passes the check.
        /// </summary>
        public static FileSystemEventHandler CreateHandler(FileSystemEventHandler handler, TimeSpan tolerance = new TimeSpan())
        {
            return new FileSystemEventHandler((s, e) => Handler(s, e, handler, tolerance));
        }

        private static void Handler(object sender, FileSystemEventArgs e, FileSystemEventHandler handler, TimeSpan tolerance)
        {
            FileDTs fileDTs = null;
            // The first event for a path adds a record whose Update is DateTime.MinValue, so that
            // path's first Changed event passes the write-time comparison.
            FlowHelper.LockableIf(() => !_lastModifiedDTs.TryGetValue(e.FullPath, out fileDTs),
                _lastModifiedDTs,
                () =>
                {
                    _lastModifiedDTs[e.FullPath] = fileDTs = new FileDTs();
                });
            // Only Changed events are checked; other change types never reach the wrapped handler.
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Changed:
                    // For example, a write at 10:00:00 with a two-second tolerance stores
                    // 10:00:02, so a later event whose write time is 10:00:01 fails this
                    // comparison.
                    FlowHelper.LockableIf(() => File.GetLastWriteTime(e.FullPath) > fileDTs.Update,
                        fileDTs,
                        () =>
                        {
                            fileDTs.Update = File.GetLastWriteTime(e.FullPath) + tolerance;
                        },
                        null,
                        () =>
                        {
                            handler(sender, e);
                        });
                    break;
            }
        }

        private class FileDTs
        {
            public DateTime Update;
        }
        static readonly Dictionary<string, FileDTs> _lastModifiedDTs = new Dictionary<string, FileDTs>();
    }
}
