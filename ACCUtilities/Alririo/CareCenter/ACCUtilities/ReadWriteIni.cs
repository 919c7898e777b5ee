using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// The program's settings file, CareCenter.ini: Auto is the user's copy under
    /// %LocalAppData%\alririo\CareCenter, System the machine's under %ProgramData%\alririo\CareCenter.
    /// </summary>
    public class ReadWriteIni
    {
        public enum IniLocation
        {
            Auto,
            System
        }

        private static readonly object _lock = new object();

        public static string GetIniPath(IniLocation location)
        {
            Environment.SpecialFolder folder = location == IniLocation.System
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.LocalApplicationData;
            return Path.Combine(Environment.GetFolderPath(folder), "alririo", "CareCenter", "CareCenter.ini");
        }

        /// <summary>The value of key in [section], or "" when there is none.</summary>
        public string GetIni(string section, string key, IniLocation location)
        {
            lock (_lock)
            {
                List<string> lines = ReadLines(location);
                int sectionEnd;
                int index = FindKey(lines, section, key, out sectionEnd);
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>Sets key in [section], adding the section or the key where missing.</summary>
        public void WriteIni(string section, string key, string value, IniLocation location)
        {
            lock (_lock)
            {
                List<string> lines = ReadLines(location);
                int sectionEnd;
                int index = FindKey(lines, section, key, out sectionEnd);
                if (index >= 0)
                {
                    lines[index] = key + "=" + value;
                }
                else if (sectionEnd >= 0)
                {
                    lines.Insert(sectionEnd, key + "=" + value);
                }
                else
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                string path = GetIniPath(location);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, lines, Encoding.Unicode);
            }
        }

        private static List<string> ReadLines(IniLocation location)
        {
            string path = GetIniPath(location);
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        /// <summary>
        /// The line index of key in [section], or -1; sectionEnd is the index after the section's
        /// last line, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (!inSection || line.Length == 0)
                {
                    continue;
                }
                sectionEnd = i + 1;
                int equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
