/*
 * Appends each message as one line, with a millisecond timestamp and its status, to a single file
 * in the temp folder. All overloads end in Write(message, status), which takes a lock so that
 * lines written from different threads stay whole.
 */
using System;
using System.IO;

namespace InstInterface
{
    /// <summary>
    /// The installer's log, a text file in the temp folder.
    /// </summary>
    public static class Logger
    {
        public enum MessageStatus
        {
            Info,
            Error
        }

        private static readonly object sync = new object();

        public static string FilePath { get; } = Path.Combine(Path.GetTempPath(), "InstHostWpf.log");

        public static void Write(string message)
        {
            Write(message, MessageStatus.Info);
        }

        public static void Write(string message, Exception exception)
        {
            // With an exception, the message gets a new line and the exception's text and is
            // logged as Error; with null it is logged as plain Info.
            Write(exception == null ? message : message + Environment.NewLine + exception, exception == null ? MessageStatus.Info : MessageStatus.Error);
        }

        public static void WriteE(string message)
        {
            Write(message, MessageStatus.Error);
        }

        public static void Write(string message, MessageStatus status)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {status} {message}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the installation.
            }
        }
    }
}
