using System;
using System.IO;

namespace Alririo.CareCenter.ACCNotifyShow
{
    /// <summary>
    /// The history of the notices shown, which the main window lists: one tab-separated line per
    /// notice (time, category, icon, unread, title, content) appended to
    /// %ProgramData%\alririo\CareCenter\NotifyHistory.log.
    /// </summary>
    public static class LogHistory
    {
        public enum iconImg
        {
            PWM,
            Performance,
            TUP
        }

        private static readonly object _lock = new object();

        public static string HistoryFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "alririo", "CareCenter", "NotifyHistory.log");

        public static void In(string title, string content, string category, bool bUnread, iconImg icon)
        {
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), category, icon, bUnread, title, content.Replace("\t", " ").Replace("\r", " ").Replace("\n", " "));
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
                    File.AppendAllText(HistoryFile, line + Environment.NewLine);
                }
                catch (Exception e)
                {
                    LogDebug.Log.e("[LogHistory] In()", e);
                }
            }
        }
    }
}
