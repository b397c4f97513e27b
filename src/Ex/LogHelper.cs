using System;
using System.IO;

namespace Melvenor.ScanApp.Ex
{
    public class LogHelper
    {
        /// <summary>
        /// All callers share this one instance, and its lock.
        /// </summary>
        private static readonly LogHelper instance = new LogHelper();
        private readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScanApp.log");

        public static LogHelper Init()
        {
            return instance;
        }

        public void WriterLog(string text)
        {
            // The lock keeps lines from concurrent callers from mixing in the file.
            lock (this)
                File.AppendAllText(this.logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
        }
    }
}
