/*
 * Appends timestamped lines to a UTF-16 text file, creating any missing folders first. When no
 * path has been set by the first write, a daily path under the current directory is built and
 * kept, so later writes in the same process stay in that file even after midnight.
 */
using System;
using System.Text;
using System.IO;

namespace Mx5GPowerService
{
    public class Logger
    {
        private int logSize;

        public string FilePath { get; set; }
        public string FileName { get; set; }

        public string LogPath { get; set; }

        public Logger()
        {
            
        }

        public Logger(string logPath)
        {
            this.LogPath = logPath;
        }
        
        public void LogEvent(string format, params object[] arg)
        {
            // The placeholders in format must match arg, or string.Format throws FormatException
            // before anything is written.
            LogEvent(string.Format(format, arg));
        }

        public void LogEvent(string message)
        {
            if (string.IsNullOrEmpty(LogPath))
            {
                // For example, this yields <current dir>\yyyy\MM\yyyy-MM-dd.txt using today's
                // date.
                LogPath = string.Format("{0}\\{1:yyyy}\\{1:MM}\\{1:yyyy-MM-dd}.txt",
                    Directory.GetCurrentDirectory(), DateTime.Now);
            }

            FileInfo fileInfo = new FileInfo(LogPath);
            if (!fileInfo.Directory.Exists)
            {
                // Appending to a file doesn't create missing directories, so create them here
                fileInfo.Directory.Create();
            }

            var newMessage = string.Format("{0:yyyy/MM/dd HH:mm:ss} {1}", DateTime.Now, message) + Environment.NewLine;
            // AppendAllText creates the file when absent and opens and closes it on every call.
            File.AppendAllText(LogPath, newMessage, Encoding.Unicode);

        }

        public void SetLogPath(string logPath)
        {
            Console.Write("Logger : SetLogPath");
            this.LogPath = logPath;
        }

        public void SetLogSize(int logSize)
        {
            Console.Write("Logger : SetLogSize");
            this.logSize = logSize;
        }
    }
}
