using System;
using System.Diagnostics;
using System.IO;

namespace LogHandler
{
    #region Error Log

    /// <summary>
    /// Writes the errors of every module to the program's log file
    /// </summary>
    public sealed class ErrorLog
    {
        /// <summary>
        /// Lazy singleton with double-checked locking.
        /// </summary>
        private static volatile ErrorLog instance = null;
        private static object lockInstance = new object();
        /// <summary>
        /// Serialises appends so lines from different threads do not interleave.
        /// </summary>
        private static readonly object locker = new object();

        public static ErrorLog Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockInstance)
                    {
                        if (instance == null)
                            instance = new ErrorLog();
                    }
                }
                return instance;
            }
        }

        private ErrorLog() { }

        /// <summary>
        /// Folder of the log file, beside the program's Settings and Shops
        /// </summary>
        public string LogPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Logs/"; }
        }

        /// <summary>
        /// Appends a timestamped line to ErrorLog.txt and, if wanted, to the trace
        /// </summary>
        /// <param name="message">Text to log</param>
        /// <param name="toTrace">Also write the line to the trace</param>
        public void Log(string message, bool toTrace = true)
        {
            // The timestamp is local time taken before the lock, so under contention the lines may
            // not be in time order.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            lock (locker)
            {
                try
                {
                    // Does nothing if the folder already exists.
                    Directory.CreateDirectory(LogPath);
                    File.AppendAllText(LogPath + "ErrorLog.txt", line + Environment.NewLine);
                }
                catch (Exception e)
                {
                    // A write failure goes to the trace instead of throwing, so Log never throws
                    // into its callers' catch blocks.
                    Trace.WriteLine("ErrorLog Log: " + e);
                }
            }
            if (toTrace)
                Trace.WriteLine(line);
        }
    }

    #endregion
}
