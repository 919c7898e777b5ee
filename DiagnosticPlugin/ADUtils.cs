using System;
using System.Diagnostics;
using System.IO;

namespace DiagnosticPlugin
{
    public static class ADUtils
    {
        /// <summary>
        /// True when the Intel Rapid Storage driver (iaStorAC or iaStorA) is installed at version 15
        /// or later, which passes NVMe health queries on to the drives behind it.
        /// </summary>
        public static bool CheckIntelRstDriverSupport()
        {
            foreach (string driver in new[] { "iaStorAC.sys", "iaStorA.sys" })
            {
                string path = Path.Combine(Environment.SystemDirectory, "drivers", driver);
                if (File.Exists(path) && FileVersionInfo.GetVersionInfo(path).FileMajorPart >= 15)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
