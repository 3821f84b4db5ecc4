/*
 * Formats log entries for the console: a timestamp header once per new second, an optional method
 * location or stack trace, and the message wrapped to the console width with indented continuation
 * lines. Each entry is printed in a color chosen by verbosity, and the previous color is restored
 * afterward.
 */
using System;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class ConsoleLogger : ILogger, IDisposable
    {
        /// <summary>
        /// An empty or null format turns the timestamp header off.
        /// </summary>
        public string OutputDateFormat { get; set; } = "MM/dd hh:mm:ss";

        /// <summary>
        /// Second for which the last header was printed; entries in the same or an earlier second
        /// print none.
        /// </summary>
        private DateTime _lastDT;

        public void Write(LogHelper.Entry entry)
        {
            var builder = new System.Text.StringBuilder();

            // Print the date and time once for every second in which something is logged
            if ( !string.IsNullOrEmpty(OutputDateFormat) )
            {
                DateTime dt = entry.DateTime.LocalDateTime;
                // Throw away 7 digits of the seconds
                dt = dt.AddTicks(-(dt.Ticks % TimeSpan.TicksPerSecond));

                if ( dt > _lastDT )
                {
                    _lastDT = dt;
                    builder.AppendLine($"-----  {dt.ToString(OutputDateFormat)}  -----");
                }
            }

            // Add stack trace if needed
            switch ( entry.LoggingStackTraceMode )
            {
                case LoggingStackTraceMode.Location:
                    if ( entry.StackFrames.Length > 0 )
                    {
                        var method = entry.StackFrames[0].GetMethod();
                        builder.Append(method.DeclaringType.Name);
                        builder.Append(".");
                        builder.Append(method.Name);
                    }
                    else
                    {
                        builder.Append("Unknown method");
                    }
                    break;

                case LoggingStackTraceMode.StackTrace:
                    builder.Append(entry.StackTrace);
                    break;
            }
            // The separator follows whatever is already in the builder, including a header line on
            // its own.
            if ( builder.Length > 0 ) builder.Append(": ");

            // Add actual message
            builder.Append(entry.Message);

            // Add a space before a line wrap
            for ( int i = 0; i < builder.Length; )
            {
                int end = builder.IndexOf("\r\n", i);
                if ( end == -1 )
                {
                    end = builder.Length;
                }
                // Inserts a break and a two-space indent every BufferWidth - 2 positions, and end
                // grows by the 4 inserted characters so the loop still stops at the line's end;
                // with an 80-column buffer a 200-character line gets breaks at 78 and 156.
                for ( int j = i + Console.BufferWidth - 2; j < end; j += Console.BufferWidth - 2 )
                {
                    builder.Insert(j, "\r\n  ");
                    end += 4;
                }
                // Skips past the line's own CRLF to the next line.
                i = end + 2;
            }

            // Print message
            ConsoleColor colorBack = Console.ForegroundColor;
            // Verbosities not listed here keep the current color.
            switch ( entry.Verbosity )
            {
                case LoggingVerbosity.Information:
                    Console.ForegroundColor = ConsoleColor.White;
                    break;

                case LoggingVerbosity.Details:
                    Console.ForegroundColor = ConsoleColor.Green;
                    break;

                case LoggingVerbosity.Warnings:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;

                case LoggingVerbosity.Errors:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;
            }
            Console.WriteLine(builder.ToString());
            Console.ForegroundColor = colorBack;
        }

        /// <summary>
        /// Output is written immediately in Write, so these have nothing to do.
        /// </summary>
        public void Idle()
        {
        }

        public void Dispose()
        {
        }
    }
}
